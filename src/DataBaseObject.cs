/*
 * Keeps measurement sessions, records and events in a local SQLite file (AppData.db) and sends
 * them to a remote PHP endpoint through a hidden WinForms WebBrowser. Every server call is a GET
 * navigation. The integer type_of_request, set just before each navigation, tells ProgressChanged
 * how to read the reply once WebBr_Navigated has set Finished_flag, so a next step is always
 * started from the handler of the step before it. New sessions, records and events are written
 * locally first with uploaded=0. A five-minute timer then runs the chain: server ID, then unsent
 * sessions one at a time, then copying global IDs into records and events, then records one at a
 * time, then events. Replies are either plain integers (a positive ID, -1 or -100) or
 * '$'-separated rows of '|'-separated fields, which are loaded into DataTables and handed out
 * through events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Finisar.SQLite;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Data;

namespace Ant_HR_App
{
    /// <summary>
    /// Owns a single WebBrowser and a single pending-request code, so only one server exchange can
    /// be in progress at a time. Any new Navigate replaces whatever reply the handlers were still
    /// waiting for.
    /// </summary>
    class DataBaseObject : IDisposable
    {
        /// <summary>
        /// Default endpoint; load_server_address replaces it with the first line of srv.ini when
        /// that file can be read. Every request URL is this value plus a "?action=..." query.
        /// </summary>
        public static string serverAddress = "https://203.0.113.10/health_monitoring/admin.php";

        /// <summary>
        /// Replaced by SetConnection on every local query, so no connection stays open between
        /// calls.
        /// </summary>
        private SQLiteConnection sql_con;
        /// <summary>
        /// Reused by each query method; it always holds the command of the most recent local query.
        /// </summary>
        private SQLiteCommand sql_cmd;
        private SQLiteDataAdapter DB;
        private DataSet DS = new DataSet();
        private DataTable DT = new DataTable();

        /// <summary>
        /// Hidden browser used only as an HTTP client; its Navigated and ProgressChanged events
        /// drive the whole reply-handling state machine.
        /// </summary>
        public WebBrowser WebBr = new WebBrowser();
       
        /// <summary>
        /// Session ID saved by load_rr_intervals, so that case 7 can request that same session's
        /// events once the RR rows have arrived.
        /// </summary>
        private string IDsessionToLoad = "";

        /// <summary>
        /// Server-side ID of the live session, or -1 when there is none. It is written into new
        /// records and events as their global session ID, and close_session only contacts the
        /// server when it is positive.
        /// </summary>
        private int IDSession = -1;
        int type_of_request; //1 = authentication, 2=retreive server ID, 3= add server, 4= start session, 5= close session, 6 = directly called update
        //7 = loadrrintervals, 8 = old session upload, 9 = record upload, 10 = old record upload, 11 = estabilished connection
        //12=old RRdata upload, 13=old event upload, 14=Close session, 15 = Load Events, 16 = Load Experiments

        int IDServer = -1;  //ID of the server in DB
        /// <summary>
        /// Stays -1 until authentication succeeds. Sessions saved earlier carry '-1' as subject
        /// until UpdateIDSubject fills in the real value.
        /// </summary>
        int IDSubject = -1; //ID of the subject in DB
        /// <summary>
        /// Returned by AddSession (the SQLite row ID). Live records and events store it as their
        /// local session key so UpdateLocalDB can attach the global ID later.
        /// </summary>
        int IDSession_local;//ID of the current session in local DB
        int IDSession_signal_RR;
        int IDSession_signal_FP;

        /// <summary>
        /// Set by WebBr_Navigated when a reply has arrived, and cleared by each case in
        /// ProgressChanged after handling it, so one reply is processed only once even though
        /// ProgressChanged fires repeatedly.
        /// </summary>
        bool Finished_flag; 
        /// <summary>
        /// Read only by case 4; while false, each outcome of that case inserts its own local
        /// session row.
        /// </summary>
        bool sessionInDB; 

        /// <summary>
        /// Local ID of the session currently being sent by create_old_session. Case 8 pairs it with
        /// the server's reply to update the session, its records and its events.
        /// </summary>
        int IDSession_local_db;
        int IDSession_db;
        int IDsess_temp;
        /// <summary>
        /// These _temp fields copy the last live RR record so case 9 can store it again if a direct
        /// upload reply is not a positive ID.
        /// </summary>
        string FS_ts_temp;
        string ms_local_ts_temp;
        string global_ts_temp;
        string ms_global_ts_temp;
        string RR_int_temp;
        int count_temp;

        
        /// <summary>
        /// The _old fields hold the record currently being re-sent by an add_old_*_record call.
        /// </summary>
        string IDsess_old;
        string FS_ts_old;
        string ms_local_ts_old;
        string global_ts_old;
        string ms_global_ts_old;
        string RR_int_old;
        string count_old;
        /// <summary>
        /// Row ID in the records table of the record being sent; case 10 marks exactly this row
        /// uploaded on success.
        /// </summary>
        int id_record_old;

        /// <summary>
        /// Row ID in the events table of the event being sent; cases 12 and 13 mark it uploaded on
        /// success.
        /// </summary>
        int id_event_old;

        Queue<string> stop_dates = new Queue<string>();  //sessions that CloseOldSessions still has to close
        /// <summary>
        /// Kept in step with stop_dates: both queues are filled and dequeued together, so the n-th
        /// ID belongs to the n-th stop date.
        /// </summary>
        Queue<string> global_ids = new Queue<string>();

        /// <summary>
        /// Set from outside when recording ends. The next add_*_record call stores
        /// session_stop_time locally, clears this flag and then calls close_session.
        /// </summary>
        public bool end_of_session = false;

        /// <summary>
        /// The Event_ fields copy the arguments of the last event call; the upload handlers shown
        /// here do not read them back.
        /// </summary>
        string Event_Desc;
        string Event_TimeStmp;
        string Event_Params;
        int Event_IDSess;

        
        /// <summary>
        /// Every status message, success or failure, goes out through this event as text starting
        /// with a line break.
        /// </summary>
        public event EventHandler<DebugDB> DebugDB_Event;
        /// <summary>
        /// Raised by load_connection_settings with the username, the password and the third line of
        /// the settings file.
        /// </summary>
        public event EventHandler<UserPassReturn> UserPassReturn_Event;
        public event EventHandler<SessionTable> SessionTable_Event;
        public event EventHandler<RRdataTable> RRdataTable_Event;
        public event EventHandler<EventDataTable> EventDataTable_Event;
        public event EventHandler<ExperimentsDataTable> ExperimentsDataTable_Event;

        /// <summary>
        /// The three tables below are created once and then cleared and refilled by each load
        /// reply. The same instance is passed to subscribers every time.
        /// </summary>
        DataTable RR_dataTable = new DataTable();
        DataTable Event_dataTable = new DataTable();
        DataTable Experiments_dataTable = new DataTable();

        string RRdateBeginning = "";

        #region variables for DB connection

        /// <summary>
        /// Sent URL-escaped by authenticate_to_database; filled from config/database_connection.dat
        /// or by SetUserPassword.
        /// </summary>
        public string username = "";
        public string password = "";
        public bool uploadData = true;

        #endregion


        #region Session Table

        /// <summary>
        /// Receives the user's sessions from case 6 with the six columns defined in
        /// initSessionTable.
        /// </summary>
        DataTable dgv_Sessions = new DataTable();

        #endregion

        #region new session parameters

        /// <summary>
        /// Arguments of the last create_session call, kept so that case 4 can write the session
        /// row.
        /// </summary>
        string name_tmp = "";
        string start_date_tmp = "";
        string stop_date_tmp = "";
        string experiment_tmp = "";
        string note_tmp = "";

        string name_old = "";
        string start_date_old = "";
        string stop_date_old = "";
        string experiment_old = "";
        string note_old = "";

        /// <summary>
        /// Stop time used when end_of_session makes the next record close the session.
        /// </summary>
        public string session_stop_time = "";

        #endregion


        /// <summary>
        /// A WinForms timer, so its Tick runs on the UI thread, the same thread as the browser
        /// events.
        /// </summary>
        Timer UploadTimer = new Timer();


        /// <summary>
        /// Loads the server address and credentials before wiring the browser handlers, so the
        /// first request already uses the configured endpoint. The 300000 ms interval means the
        /// first automatic upload attempt starts five minutes after construction.
        /// </summary>
        public DataBaseObject()
        {
            load_server_address();
            load_connection_settings();
            WebBr.Navigated += new WebBrowserNavigatedEventHandler(WebBr_Navigated);
            WebBr.ProgressChanged += new WebBrowserProgressChangedEventHandler(ProgressChanged);
            initRRdataTable();
            initEventDataTable();
            initExperimentsDataTable();
            initSessionTable();

            UploadTimer.Interval = 300000;
            UploadTimer.Tick += new EventHandler(UploadTimer_Tick);
            UploadTimer.Start();
        
        }

        /// <summary>
        /// Releases the timer first so no further upload chain can start, then disposes the SQLite
        /// objects that exist and the browser.
        /// </summary>
        void IDisposable.Dispose()
        {
            UploadTimer.Dispose();
            if (sql_con != null) sql_con.Dispose();
            if (sql_cmd != null) sql_cmd.Dispose();
            if (DB != null) DB.Dispose();
            DS.Dispose();
            DT.Dispose();
            WebBr.Dispose();
            RR_dataTable.Dispose();
            Event_dataTable.Dispose();
            dgv_Sessions.Dispose();
        }

        /// <summary>
        /// Each tick restarts the whole upload chain from the server-ID lookup. Anything that
        /// failed earlier is retried here, because unsent rows still have uploaded=0.
        /// </summary>
        private void UploadTimer_Tick(object sender, EventArgs e)
        {
            get_ID_server();
        }

        /// <summary>
        /// Only changes the in-memory credentials; saveDataBaseConnectionSettingd is what writes
        /// them to disk.
        /// </summary>
        public void SetUserPassword(string usr, string pass)
        {
            username = usr;
            password = pass;
        }

        #region Local DB functions

        /// <summary>
        /// The relative file name resolves against the process working directory, and each call
        /// builds a new connection object that the caller must open and close.
        /// </summary>
        private void SetConnection()
        {
            sql_con = new SQLiteConnection("Data Source=AppData.db;Version=3;New=False;Compress=True;");
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal; for example it's
        /// becomes it''s. A null is returned unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        /// <summary>
        /// Runs one statement on a new connection, then asks SQLite for last_insert_rowid on that
        /// same connection. After an insert this is the new row's ID; updates ignore the value. Any
        /// exception closes the connection, is reported through DebugDB_Event and leaves the result
        /// at 0.
        /// </summary>
        private int ExecuteQuery(String txtQuery)
        {
            int IDOut = 0;
            try
            {
                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                sql_cmd.CommandText = txtQuery;
                sql_cmd.ExecuteNonQuery();
                // Must run before the connection is closed, because last_insert_rowid is kept per
                // connection.
                sql_cmd = sql_con.CreateCommand();
                sql_cmd.CommandText ="SELECT last_insert_rowid()";
                SQLiteDataReader r = sql_cmd.ExecuteReader();

                try
                {
                    if (r.Read())
                    {
                        // The row ID is read as text and parsed; if parsing fails, IDOut stays 0.
                        Int32.TryParse(r.GetString(0), out IDOut);
                    }
                }
                finally
                {
                    r.Close();
                    sql_con.Close();
                }
            }
            catch(Exception e)
            {
                sql_con.Close();
                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\n" + e.Message));
            }

            return IDOut;
        }

        /// <summary>
        /// Reads last_insert_rowid on a newly opened connection and returns it, or returns 0 after
        /// an error has been reported through DebugDB_Event.
        /// </summary>
        private int ReturnLastID()
        {
            int outID = 0;
            try
            {
                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                
                sql_cmd.CommandText = "SELECT last_insert_rowid()";
                outID = (int)sql_cmd.ExecuteScalar();
                sql_con.Close();
            }
            catch (Exception e)
            {
                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB ("\r\n" + e.Message));
            }
            return outID;
        }

        /// <summary>
        /// Entry point of the backlog upload. It first copies known global IDs into records and
        /// events, then sends at most one session with uploaded=0. Case 8 calls this method again
        /// after each success, so the sessions go up one request at a time. When none are left, it
        /// moves on to records.
        /// </summary>
        public void UploadOldSessions()
        {
            try
            {
                UpdateLocalDB(); 
                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                sql_cmd.CommandText = "SELECT id_local, name, start_date, stop_date, experiment, subject, note from sessions where uploaded=0 LIMIT 1";
                SQLiteDataReader r = sql_cmd.ExecuteReader();

                try
                {
                    if (r.Read())
                    {
                        // Kept in a field because the server's reply arrives later in case 8,
                        // which needs to know which local row it belongs to.
                        Int32.TryParse(r.GetString(0), out IDSession_local_db);
                        create_old_session(r.GetString(1), r.GetString(2), r.GetString(3), r.GetString(4), r.GetString(5), r.GetString(6));
                    }
                    else
                    {
                        if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nAll sessions uploaded!Uploading records started...."));
                        UploadOldRecords();
                    }
                }
                finally
                {
                    r.Close();
                    sql_con.Close();
                }
                
            }
            catch(Exception e)
            {
                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\n" + e.Message));
            }
        }

        /// <summary>
        /// Sends at most one unsent record whose session already has a global ID
        /// (id_session_global&gt;0). Records of sessions not yet on the server wait for a later
        /// pass. Case 10 calls this again after each success, and once none are left it continues
        /// with events.
        /// </summary>
        public void UploadOldRecords()
        {
            try
            {
                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                sql_cmd.CommandText = "SELECT id, id_session_global, TS_local, ms_local, TS_global, ms_global, Value_text, Value_double, id_signal from records where uploaded=0 and id_session_global>0 LIMIT 1";
                SQLiteDataReader r = sql_cmd.ExecuteReader();

                try
                {
                    if (r.Read())
                    {
                        Int32.TryParse(r.GetString(0), out id_record_old);
                        // id_signal picks the server action: 2 is an RR record, 12 general data
                        // and 14 accelerometer data, the same codes the add_*_record methods
                        // store. Any other code sends nothing, which stops the chain until the
                        // next timer tick.
                        if (r.GetString(8) == "2")
                        {
                            add_old_RR_record(r.GetString(1), r.GetString(2), r.GetString(3), r.GetString(4), r.GetString(5), r.GetString(6), r.GetString(7));
                        }
                        if (r.GetString(8) == "12")
                        {
                            add_old_GenData_record(r.GetString(1), r.GetString(2), r.GetString(3), r.GetString(4), r.GetString(5), r.GetString(6), r.GetString(7));
                        }
                        if (r.GetString(8) == "14")
                        {
                            add_old_AccData_record(r.GetString(1), r.GetString(2), r.GetString(3), r.GetString(4), r.GetString(5), r.GetString(6), r.GetString(7));
                        }
                    }
                    else
                    {
                        if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nAll Records uploaded!"));
                        UploadOldEvents();
                    }
                }
                finally
                {
                    r.Close();
                    sql_con.Close();
                }

            }
            catch (Exception e)
            {
                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\n" + e.Message));
            }
        }

        /// <summary>
        /// Last link of the upload chain: sends one unsent event whose session has a global ID.
        /// Cases 12 and 13 call it again after each success until the query returns no row.
        /// </summary>
        public void UploadOldEvents()
        {
            try
            {
                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                sql_cmd.CommandText = "SELECT IDSess_local, IDSess_global, Description, Timestamp, Parameters,id from events where uploaded=0 and IDSess_global>0 LIMIT 1";
                SQLiteDataReader r = sql_cmd.ExecuteReader();

                try
                {
                    if (r.Read())
                    {
                        Int32.TryParse(r.GetString(5), out id_event_old);
                        // The WHERE clause ensures IDSess_global is above 0, so this parse sees a
                        // session ID the server returned.
                        add_old_event(Int32.Parse(r.GetString(1)), r.GetString(2), r.GetString(3), r.GetString(4));
                    }
                    else
                    {
                        if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nAll Events uploaded!"));
                    }
                }
                finally
                {
                    r.Close();
                    sql_con.Close();
                }

            }
            catch (Exception e)
            {
                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\n" + e.Message));
            }
        }

        /// <summary>
        /// Inserts a session row with every text value quote-escaped and returns its new id_local.
        /// The server and subject IDs are stored as text, which is why the later fix-up updates
        /// compare them with '-1'.
        /// </summary>
        private int AddSession(string name, string start_date, string experiment, string server, string subject, string note, int id_global, int uploaded)
        {
            string q = "insert into  sessions (name, start_date, experiment, server, subject, note, id_global, uploaded) values ('"
                        + EscapeSql(name) + "','" + EscapeSql(start_date) + "','" + EscapeSql(experiment) + "','" + EscapeSql(server) + "','" + EscapeSql(subject) + "','" + EscapeSql(note) + "'," + id_global + "," + uploaded + ")";
            return ExecuteQuery(q);
        }

        /// <summary>
        /// Links a local session to its server ID and flags it uploaded, which removes it from the
        /// unsent-session query.
        /// </summary>
        private void UpdateGobalSessionId(int localID, int globalID)
        {
            string q = "update sessions set  id_global=" + globalID + ", uploaded = 1 where id_local=" + localID;
            ExecuteQuery(q);
        }

        /// <summary>
        /// Records the stop date locally only. CloseOldSessions later picks up sessions that have
        /// both a stop date and a global ID.
        /// </summary>
        private void CloseSession(int id_local, string stop_date)
        {
            string q = "update sessions set stop_date = '" + EscapeSql(stop_date) + "' where id_local=" + id_local;
            ExecuteQuery(q);
        }

        private void MarkSessionAsUploaded(int id_local)
        {
            string q = "update sessions set uploaded = 1 where id_local=" + id_local;
            ExecuteQuery(q);
        }

        /// <summary>
        /// Inserts one measurement row and returns its row ID. Value_double is passed and stored as
        /// a quoted string; id_signal tells the upload step which server action to use.
        /// </summary>
        private int AddRecord(string TS_local, string ms_local, string TS_global, string ms_global, string Value_text, string Value_double, int id_session_local, int id_session_global, int uploaded, int id_signal)
        {
            string q = "insert into  records (TS_local, ms_local, TS_global, ms_global, Value_text, Value_double, id_session_local, id_session_global, uploaded, id_signal) values ('"
                        + EscapeSql(TS_local) + "','" + EscapeSql(ms_local) + "','" + EscapeSql(TS_global) + "','" + EscapeSql(ms_global) + "','" + EscapeSql(Value_text) + "','" + EscapeSql(Value_double) + "'," + id_session_local + "," + id_session_global + "," + uploaded + "," + id_signal + ")";
            return ExecuteQuery(q);
        }

        /// <summary>
        /// Resends a close request for every session that has a global ID and a stop date. They are
        /// queued first and sent one per reply, because each Navigate would cancel the previous
        /// one.
        /// </summary>
        public void CloseOldSessions()
        {
            try
            {
                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                sql_cmd.CommandText = "SELECT stop_date, id_global from sessions where id_global>-1 and stop_date!=\"\"";
                // Fresh queues drop any entries left over from an earlier pass that was cut short.
                stop_dates = new Queue<string>();
                global_ids = new Queue<string>(); 
                SQLiteDataReader r = sql_cmd.ExecuteReader();

                while (r.Read())
                {
                    stop_dates.Enqueue(r.GetString(0));
                    global_ids.Enqueue(r.GetString(1));
                }
                r.Close();
                sql_con.Close();

                // One at a time: a Navigate cancels the one before it, so case 14 sends the next.
                if (stop_dates.Count > 0)
                {
                    string stop = stop_dates.Dequeue();
                    string IDS = global_ids.Dequeue();
                    close_old_session(IDS, stop);
                }
            }
            catch (Exception e)
            {
                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\n" + e.Message));
            }
        }

        /// <summary>
        /// For every session already known to the server (id_global above -1), copies its global ID
        /// into all records and events saved under its local ID. This lets UploadOldRecords and
        /// UploadOldEvents send rows that were stored before the session was uploaded.
        /// </summary>
        private void UpdateLocalDB()
        {
            try
            {
                SetConnection();
                sql_con.Open();
                sql_cmd = sql_con.CreateCommand();
                sql_cmd.CommandText = "SELECT id_local, id_global from sessions where id_global>-1";
                Queue<string> local_ids = new Queue<string>();
                // This local queue hides the field of the same name, so the close queue used by
                // CloseOldSessions is not touched here.
                Queue<string> global_ids = new Queue<string>(); 
                SQLiteDataReader r = sql_cmd.ExecuteReader();

                while (r.Read())
                {
                    local_ids.Enqueue(r.GetString(0));
                    global_ids.Enqueue(r.GetString(1));
                }
                r.Close();
                sql_con.Close();

                while (local_ids.Count > 0)
                {
                    string IDL = local_ids.Dequeue();
                    string IDG = global_ids.Dequeue();
                    string ql = "update records set id_session_global = " + IDG + " where id_session_local = " + IDL;
                    ExecuteQuery(ql);
                    ql = "update events set IDSess_global = " + IDG + " where IDSess_local = " + IDL;
                    ExecuteQuery(ql);
                }
            }
            catch (Exception e)
            {
                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\n" + e.Message));
            }
        }

        /// <summary>
        /// Same record update UpdateLocalDB does in bulk, but for one session, right after case 8
        /// learns its global ID.
        /// </summary>
        private void UpdateGlobalSessionForRecords(int id_local, int id_global)
        {
            string q = "update records set id_session_global =" + id_global + " where id_session_local=" + id_local;
            ExecuteQuery(q);
        }

        /// <summary>
        /// Flags one record row as sent so the next UploadOldRecords query skips it.
        /// </summary>
        private void MarkRecordAsUploaded(int id_local)
        {
            string q = "update records set uploaded = 1 where id=" + id_local;
            ExecuteQuery(q);
        }

        /// <summary>
        /// Stores an event row with the current local and global session IDs and returns its row
        /// ID.
        /// </summary>
        private int AddEvent( int IDsessLocal, int IDsessGlobal, string Desc, string TimeStmp, string Params, int uploaded)
        {
            string q = "insert into events (IDSess_local,IDSess_global, Description, Timestamp, Parameters, uploaded) values (" + IDsessLocal + "," + IDsessGlobal + ",'" + EscapeSql(Desc) + "','" + EscapeSql(TimeStmp) + "','" + EscapeSql(Params) + "'," + uploaded + ")";
            return ExecuteQuery(q);
        }

        /// <summary>
        /// Gives the events of a newly uploaded session their global ID so UploadOldEvents can send
        /// them.
        /// </summary>
        private void UpdateGlobalSessionForEvents(int id_local, int id_global)
        {
            string q = "update events set IDSess_global =" + id_global + " where IDSess_local=" + id_local;
            ExecuteQuery(q);
        }

        /// <summary>
        /// Flags one event row as sent so UploadOldEvents moves on to the next one.
        /// </summary>
        private void MarkEventAsUploaded(int id_local)
        {
            string q = "update events set uploaded = 1 where id=" + id_local;
            ExecuteQuery(q);
        }


        /// <summary>
        /// Fills in the server ID on sessions that were saved before it was known; run once case 2
        /// or 3 has set IDServer.
        /// </summary>
        private void UpdateIDServer()
        {
            string q = "update sessions set server = " + IDServer + " where server='-1'";
            ExecuteQuery(q);
        }

        /// <summary>
        /// Same as UpdateIDServer but for the subject, once case 1 has set IDSubject.
        /// </summary>
        private void UpdateIDSubject()
        {
            string q = "update sessions set subject = " + IDSubject + " where subject='-1'";
            ExecuteQuery(q);
        }

        #endregion

        #region Online DB functions

        /// <summary>
        /// Type 1 request. The credentials are URL-escaped. A reply of -100 is reported as wrong
        /// credentials by WebBr_Navigated; a positive reply becomes IDSubject in case 1.
        /// </summary>
        public void authenticate_to_database()
        {
            type_of_request = 1;
            WebBr.Navigate(serverAddress + "?action=authentication&username=" + Uri.EscapeDataString(username) + "&password=" + Uri.EscapeDataString(password));
        }

        /// <summary>
        /// Type 2 request: asks the server which ID it has for this machine's MAC address. Case 2
        /// either stores the ID and starts the backlog upload, or registers the machine when the
        /// reply is -1.
        /// </summary>
        private void get_ID_server()
        {
            type_of_request = 2;

            NetworkInterface[] m = NetworkInterface.GetAllNetworkInterfaces();
            string strHostName = Dns.GetHostName();
            string addr = Dns.GetHostByName(strHostName).AddressList[0].ToString();
            // Uses the first non-loopback interface. PhysicalAddress.ToString gives hex digits
            // with no separators, and First throws if no such interface exists; the exception is
            // not caught here.
            string mac = m.First(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback).GetPhysicalAddress().ToString();

            WebBr.Navigate(serverAddress + "?action=Get_ID_Server_For_MAC&MAC_Address=" + mac);
        }

        /// <summary>
        /// Type 3 request: registers this machine with its host name, first resolved IP address and
        /// MAC. Case 3 treats a positive reply as the new server ID.
        /// </summary>
        private void register_server()
        {
            type_of_request = 3;

            NetworkInterface[] m = NetworkInterface.GetAllNetworkInterfaces();
            String strHostName = Dns.GetHostName();
            String addr = Dns.GetHostByName(strHostName).AddressList[0].ToString();
            String mac = m.First(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback).GetPhysicalAddress().ToString();
            
            WebBr.Navigate(serverAddress + "?action=Add_Server&Name="+strHostName+"&Description=&URL=&IP_Address="+addr+ "&MAC_Address=" + mac);
        }

        /// <summary>
        /// Only saves the session locally. No request is sent here, so the row keeps uploaded=0 and
        /// reaches the server through UploadOldSessions.
        /// </summary>
        public void create_session(string name, string start_date, string experiment, string note)
        {
            name_tmp = name;
            start_date_tmp = start_date;
            experiment_tmp = experiment;
            note_tmp = note;

            type_of_request = 4;
            
            // IDSession is written as the global ID, so it is -1 unless a server session is
            // already active. IDSession_local is set to the new row's ID so later records can
            // reference it.
            IDSession_local = AddSession(name_tmp, start_date_tmp, experiment_tmp, IDServer.ToString(), IDSubject.ToString(), note_tmp, IDSession, 0);
            
        }

        /// <summary>
        /// Type 8 request: sends a stored session with start and stop dates; the session name is
        /// built from its start date. The server's new session ID comes back in case 8.
        /// </summary>
        public void create_old_session(string name, string start_date, string stop_date, string experiment, string subject, string note)
        {
            type_of_request = 8;
            WebBr.Navigate(serverAddress + "?action=Create_Old_Session&Name=" + Uri.EscapeDataString("Session on " + start_date) + "&Description=&Start_Date=" + Uri.EscapeDataString(start_date) + "&Stop_Date=" + Uri.EscapeDataString(stop_date) + "&ID_Experiment=" + experiment + "&ID_Server=" + IDServer + "&ID_Subject=" + subject + "&Note=" + Uri.EscapeDataString(note));
        }

        /// <summary>
        /// Type 14 request used by CloseOldSessions; case 14 sends the next queued close after each
        /// reply.
        /// </summary>
        public void close_old_session(string IDSession, string stop_date)
        {
            type_of_request = 14;
            WebBr.Navigate(serverAddress + "?action=Close_Session&ID_Session=" + IDSession + "&Stop_Date=" + stop_date);
        }

        /// <summary>
        /// With an active server session, this sends a type 5 close and leaves the local stop date
        /// to case 5. With no server session (IDSession of 0 or less), it only stores the stop date
        /// locally.
        /// </summary>
        public void close_session(string stop_date)
        {
            stop_date_tmp = stop_date;
            if (IDSession > 0)
            {
                type_of_request = 5;
                WebBr.Navigate(serverAddress + "?action=Close_Session&ID_Session=" + IDSession + "&Stop_Date=" + stop_date);
            }
            else
            {
                CloseSession(IDSession_local, stop_date_tmp);
            }

        }

        /// <summary>
        /// Stores the RR record locally with signal code 2 and uploaded=0; the upload happens
        /// later. The _temp copies are the values case 9 would store again.
        /// </summary>
        public void add_RR_record(string FS_ts, string ms_local_ts, string global_ts, string ms_global_ts, string RR_int, int count)
        {
            IDsess_temp = IDSession;
            FS_ts_temp = FS_ts;
            ms_local_ts_temp = ms_local_ts;
            global_ts_temp = global_ts;
            ms_global_ts_temp = ms_global_ts;
            RR_int_temp = RR_int;
            count_temp = count;
            
            AddRecord(FS_ts_temp, ms_local_ts_temp, global_ts_temp, ms_global_ts_temp, RR_int_temp, count_temp.ToString(), IDSession_local, IDSession, 0, 2);

            if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nRR record stored in internal database and will be uploaded later!"));

            // The flag is cleared before close_session, so the records that follow do not try to
            // close the session again.
            if (end_of_session)
            {
                CloseSession(IDSession_local, session_stop_time);
                end_of_session = false;
                close_session(session_stop_time);
            }
               

        }

        /// <summary>
        /// Same as add_RR_record, but stores signal code 12 with the HR value in Value_double.
        /// </summary>
        public void add_GenarlData_record(string FS_ts, string ms_local_ts, string global_ts, string ms_global_ts, string GenData, int HR)
        {
            AddRecord(FS_ts, ms_local_ts, global_ts, ms_global_ts, GenData, HR.ToString(), IDSession_local, IDSession, 0, 12);
            if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nGeneral data record stored in internal database and will be uploaded later!"));
            if (end_of_session)
            {
                CloseSession(IDSession_local, session_stop_time);
                end_of_session = false;
                close_session(session_stop_time);
            }



        }

        /// <summary>
        /// Same pattern with signal code 14 for accelerometer data.
        /// </summary>
        public void add_AcclData_record(string FS_ts, string ms_local_ts, string global_ts, string ms_global_ts, string AccData, int count)
        {
            AddRecord(FS_ts, ms_local_ts, global_ts, ms_global_ts, AccData, count.ToString(), IDSession_local, IDSession, 0, 14);
            if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nAcc data record stored in internal database and will be uploaded later!"));
            if (end_of_session)
            {
                CloseSession(IDSession_local, session_stop_time);
                end_of_session = false;
                close_session(session_stop_time);
            }



        }

        /// <summary>
        /// Sends one stored RR record and waits for case 10. The server field names are fixed by
        /// the endpoint, and the same names are used for every record kind.
        /// </summary>
        public void add_old_RR_record(string IDsess, string FS_ts, string ms_local_ts, string global_ts, string ms_global_ts, string RR_int, string count)
        {
            IDsess_old = IDsess;
            FS_ts_old = FS_ts;
            ms_local_ts_old = ms_local_ts;
            global_ts_old = global_ts;
            ms_global_ts_old = ms_global_ts;
            RR_int_old = RR_int;
            count_old = count;

            type_of_request = 10;
            WebBr.Navigate(serverAddress + "?action=Add_Zephyr_RR_Interval&ID_Session=" + IDsess +
                "&FS_Timestamp=" + FS_ts + "&FS_ms=" + ms_local_ts + "&Global_Timestamp=" + global_ts +
                "&Gloal_ms=" + ms_global_ts + "&RR_intervals=" + RR_int + "&Average_HR=" + count);
        }

        /// <summary>
        /// Accelerometer version of the record upload; it shares request type 10, so one handler
        /// marks any record kind as sent.
        /// </summary>
        public void add_old_AccData_record(string IDsess, string FS_ts, string ms_local_ts, string global_ts, string ms_global_ts, string RR_int, string count)
        {
            IDsess_old = IDsess;
            FS_ts_old = FS_ts;
            ms_local_ts_old = ms_local_ts;
            global_ts_old = global_ts;
            ms_global_ts_old = ms_global_ts;
            RR_int_old = RR_int;
            count_old = count;

            type_of_request = 10;
            WebBr.Navigate(serverAddress + "?action=Add_Zephyr_Acc_Data&ID_Session=" + IDsess +
                "&FS_Timestamp=" + FS_ts + "&FS_ms=" + ms_local_ts + "&Global_Timestamp=" + global_ts +
                "&Gloal_ms=" + ms_global_ts + "&RR_intervals=" + RR_int + "&Average_HR=" + count);
        }

        /// <summary>
        /// General-data version of the record upload; it also reuses type 10 and the same parameter
        /// names.
        /// </summary>
        public void add_old_GenData_record(string IDsess, string FS_ts, string ms_local_ts, string global_ts, string ms_global_ts, string RR_int, string count)
        {
            IDsess_old = IDsess;
            FS_ts_old = FS_ts;
            ms_local_ts_old = ms_local_ts;
            global_ts_old = global_ts;
            ms_global_ts_old = ms_global_ts;
            RR_int_old = RR_int;
            count_old = count;

            type_of_request = 10;
            WebBr.Navigate(serverAddress + "?action=Add_Zephyr_General_Data&ID_Session=" + IDsess +
                "&FS_Timestamp=" + FS_ts + "&FS_ms=" + ms_local_ts + "&Global_Timestamp=" + global_ts +
                "&Gloal_ms=" + ms_global_ts + "&RR_intervals=" + RR_int + "&Average_HR=" + count);
        }

        /// <summary>
        /// Stores the event locally against the current session IDs; it is sent later by
        /// UploadOldEvents.
        /// </summary>
        public void add_BaseLine_event(string Desc, string TimeStmp, string Params)
        {
            Event_Desc = Desc;
            Event_TimeStmp = TimeStmp;
            Event_Params = Params;
            Event_IDSess = IDSession;

            AddEvent(IDSession_local , IDSession, Desc, TimeStmp, Params, 0);
            if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nBase Line Parameters stored in internal database and will be uploaded later!"));

        }

        /// <summary>
        /// Type 12 request for a stored baseline event; on success case 12 marks id_event_old
        /// uploaded and continues with the next event.
        /// </summary>
        private void add_old_BaseLine_event(int IDsess, string Desc, string TimeStmp, string Params)
        {
            Event_Desc = Desc;
            Event_TimeStmp = TimeStmp;
            Event_Params = Params;
            Event_IDSess = IDsess;
            type_of_request = 12;
            WebBr.Navigate(serverAddress + "?action=Add_BaseLine_Event&ID_Session=" + IDsess +
                "&Description=" + Uri.EscapeDataString(Desc) + "&Time_stamp=" + Uri.EscapeDataString(TimeStmp) + "&Parameters=" + Uri.EscapeDataString(Params));
        }

        /// <summary>
        /// Same as add_BaseLine_event, but returns the new local event row ID, taken from
        /// last_insert_rowid in ExecuteQuery (0 if the insert failed).
        /// </summary>
        public int add_event(string Desc, string TimeStmp, string Params)
        {
            int IDOut = 0;
            Event_Desc = Desc;
            Event_TimeStmp = TimeStmp;
            Event_Params = Params;
            Event_IDSess = IDSession;

            IDOut = AddEvent(IDSession_local, IDSession, Desc, TimeStmp, Params, 0);
            if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nBase Line Parameters stored in internal database and will be uploaded later!"));

            return IDOut;
        }

        /// <summary>
        /// Type 13 request used by UploadOldEvents for every stored event; the text fields are
        /// URL-escaped.
        /// </summary>
        private void add_old_event(int IDsess, string Desc, string TimeStmp, string Params)
        {
            Event_Desc = Desc;
            Event_TimeStmp = TimeStmp;
            Event_Params = Params;
            Event_IDSess = IDsess;

        
            type_of_request = 13;
            WebBr.Navigate(serverAddress + "?action=Add_Event&ID_Session=" + IDsess +
                "&Description=" + Uri.EscapeDataString(Desc) + "&Time_stamp=" + Uri.EscapeDataString(TimeStmp) + "&Parameters=" + Uri.EscapeDataString(Params));
        }

        #endregion

        #region Other events

        /// <summary>
        /// Type 7 request. IDsessionToLoad is set right after Navigate, but the reply is only
        /// handled in a later browser event, so case 7 still sees this value.
        /// </summary>
        public void load_rr_intervals(string IDSession)
        {
            type_of_request = 7;

            WebBr.Navigate(serverAddress + "?action=Get_Session_RR_Intervals_TXT&ID_Session=" + IDSession);

            IDsessionToLoad = IDSession;
        }

        /// <summary>
        /// Type 15 request; case 15 fills Event_dataTable from the reply.
        /// </summary>
        public void load_events(string IDSession)
        {
            type_of_request = 15;

            WebBr.Navigate(serverAddress + "?action=Get_Session_Events_TXT&ID_Session=" + IDSession);
        }

        /// <summary>
        /// Type 16 request; case 16 fills Experiments_dataTable from the reply.
        /// </summary>
        public void load_experimets()
        {
            type_of_request = 16;

            WebBr.Navigate(serverAddress + "?action=Get_Experimets_TXT");
        }

        /// <summary>
        /// Six text columns that match, in order, the six '|' fields per row that case 7 reads.
        /// </summary>
        private void initRRdataTable()
        {
            RR_dataTable = new DataTable();

            RR_dataTable.Columns.Add("FS_timestamp");
            RR_dataTable.Columns.Add("FS_ms");
            RR_dataTable.Columns.Add("Global_timestamp");
            RR_dataTable.Columns.Add("Global_ms");
            RR_dataTable.Columns.Add("Value_text");
            RR_dataTable.Columns.Add("Value_double");
        }

        /// <summary>
        /// Three columns matching the three fields per row read by case 15.
        /// </summary>
        private void initEventDataTable()
        {
            Event_dataTable = new DataTable();

            Event_dataTable.Columns.Add("Timestamp");
            Event_dataTable.Columns.Add("Description");
            Event_dataTable.Columns.Add("SecOfDay");
        }

        /// <summary>
        /// Three columns matching the three fields per row read by case 16.
        /// </summary>
        private void initExperimentsDataTable()
        {
            Experiments_dataTable = new DataTable();

            Experiments_dataTable.Columns.Add("ID_Experiment");
            Experiments_dataTable.Columns.Add("Name");
            Experiments_dataTable.Columns.Add("Description");
        }

        /// <summary>
        /// Six columns matching the six fields per row read by case 6.
        /// </summary>
        private void initSessionTable()
        {
            dgv_Sessions = new DataTable();

            dgv_Sessions.Columns.Add("ID_Session");
            dgv_Sessions.Columns.Add("Name");
            dgv_Sessions.Columns.Add("Description");
            dgv_Sessions.Columns.Add("Start_Date");
            dgv_Sessions.Columns.Add("Stop_Date");
            dgv_Sessions.Columns.Add("Note");
        }

        #endregion

        #region Config load and save functions

        /// <summary>
        /// Takes only the first line of srv.ini as the endpoint. If the file cannot be opened, the
        /// error is swallowed and the current address is kept.
        /// </summary>
        public void load_server_address()
        {
            System.IO.StreamReader file = null;
            try
            {
                file = System.IO.File.OpenText("srv.ini");
                serverAddress = file.ReadLine();

                file.Close();
            }
            catch (Exception)
            {
                if (file != null) file.Close();
            }
        }

        /// <summary>
        /// Reads three lines: username, password and a third value that is passed on as text. When
        /// this runs from the constructor, no outside handler can be attached yet, so
        /// UserPassReturn_Event only reaches listeners on later calls.
        /// </summary>
        public void load_connection_settings()
        {
            System.IO.StreamReader file = null;
            try
            {
                file = System.IO.File.OpenText("config/database_connection.dat");
                username = file.ReadLine();
                password = file.ReadLine();
                string line = file.ReadLine();

                file.Close();

                if (UserPassReturn_Event != null) UserPassReturn_Event(this, new UserPassReturn(username, password, line));
            }
            catch (Exception)
            {
                if (file != null) file.Close();
            }
        }

        /// <summary>
        /// Type 6 request. The page text is cleared first so case 6 does not parse a previous page
        /// if the reply is slow.
        /// </summary>
        public void load_sessions()
        {
            type_of_request = 6;
            WebBr.DocumentText = "";
            WebBr.Navigate(serverAddress + "?action=Get_User_Sessions_TXT");
            
        }

        /// <summary>
        /// Writes the same three-line layout that load_connection_settings reads, replacing the
        /// file. Errors are shown in a message box instead of going through DebugDB_Event.
        /// </summary>
        public void saveDataBaseConnectionSettingd(string usr, string pass, int hrID)
        {
            try
            {
                System.IO.StreamWriter file = new System.IO.StreamWriter("config\\database_connection.dat", false);
                file.WriteLine(usr);
                file.WriteLine(pass);
                file.WriteLine(hrID);
                file.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Connection Settings Storeing Error");
            }
        }

        #endregion


        #region Online DB events

        /// <summary>
        /// Central reply dispatcher. It fires many times per navigation but does work only once
        /// Navigated has set Finished_flag and the browser is idle. Each case reads the reply
        /// according to type_of_request, clears the flag and may start the next request.
        /// </summary>
        private void ProgressChanged(Object sender, EventArgs e)
        {
            if (Finished_flag && !WebBr.IsBusy)
            {
                switch (type_of_request)
                {
                    // Type 11 has no reply handling, and unlike the other cases it does not clear
                    // Finished_flag.
                    case 11:

                        break;
                    #region case 1

                    // A positive reply is the subject ID. It is stored, written onto sessions
                    // still marked '-1' and followed by the server-ID lookup, which starts the
                    // upload chain.
                    case 1:
                        {
                            int IDOut = 0;
                            Int32.TryParse(WebBr.DocumentText, out IDOut);
                            if (IDOut > 0)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nUser successfully authenticated!"));
                                IDSubject = IDOut;
                                UpdateIDSubject();
                                get_ID_server();
                            }
                            else
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nUnknown error!"));
                            }
                            Finished_flag = false;
                            break;
                        }

                    #endregion

                    #region case 2

                    // A reply of 5 becomes IDServer, is applied to stored sessions and starts
                    // UploadOldSessions. A reply of -1 means the machine is unknown and triggers
                    // registration. Anything else stops the chain until the next timer tick.
                    case 2:
                        {
                            int IDOut = 0;
                            Int32.TryParse(WebBr.DocumentText, out IDOut);
                            if (IDOut > 0)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nSuccessfully retreived server ID!"));
                                IDServer = IDOut;
                                UpdateIDServer();
                                UploadOldSessions();
                            }
                            else if (IDOut == -1)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nServer not registred. Registration in progress..."));
                                register_server();

                            }
                            else
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nUnknown error!"));
                            }
                            Finished_flag = false;
                            break;
                        }

                    #endregion

                    #region case 3

                    // Registration reply: a positive ID is handled exactly like a successful
                    // lookup in case 2.
                    case 3:
                        {
                            int IDOut = 0;
                            Int32.TryParse(WebBr.DocumentText, out IDOut);
                            if (IDOut > 0)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nSuccessfully registred server!"));
                                IDServer = IDOut;
                                UpdateIDServer();
                                UploadOldSessions();
                            }
                            else
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nUnknown error!"));
                            }
                            Finished_flag = false;
                            break;
                        }

                    #endregion

                    #region case 4

                    // A positive reply becomes the live IDSession and is saved with uploaded=1. On
                    // -100 the session is saved with '-1' placeholders and authentication is
                    // started again. Any other reply also saves it locally with placeholders, so
                    // it can be uploaded later.
                    case 4:
                        {
                            int IDOut = 0;
                            Int32.TryParse(WebBr.DocumentText, out IDOut);
                            if (IDOut > 0)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nSuccessfully created session!"));
                                IDSession = IDOut;
                                if (!sessionInDB) IDSession_local = AddSession(name_tmp, start_date_tmp, experiment_tmp, IDServer.ToString(), IDSubject.ToString(), note_tmp, IDSession, 1);
                            }
                            else if (IDOut == -100)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nAuthentication expired. Reauthentication in progress..."));
                                if (!sessionInDB)
                                {
                                    IDSession_local = AddSession(name_tmp, start_date_tmp, experiment_tmp, "-1", "-1", note_tmp, -1, 0);
                                    authenticate_to_database();
                                }
                            }
                            else
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nUnknown error!"));
                                if (!sessionInDB) IDSession_local = AddSession(name_tmp, start_date_tmp, experiment_tmp, "-1", "-1", note_tmp, -1, 0);
                            }
                            Finished_flag = false;
                            break;
                        }
                    #endregion

                    #region case 5

                    // Every outcome stores the stop date locally. Only -100 also starts a new
                    // login, and IDSession is reset to -1 afterwards, so later records are no
                    // longer linked to the closed server session.
                    case 5:
                        {
                            int IDOut = 0;
                            Int32.TryParse(WebBr.DocumentText, out IDOut);
                            if (IDOut > 0)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nSession closed!"));
                                CloseSession(IDSession_local, stop_date_tmp);
                            }
                            else if (IDOut == -100)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nAuthentication expired. Reauthentication in progress... Session details stored in local database"));
                                CloseSession(IDSession_local, stop_date_tmp);
                                authenticate_to_database();
                            }
                            else
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nUnknown connection error! Session details stored in local database"));
                                CloseSession(IDSession_local, stop_date_tmp);
                            }
                            IDSession = -1;
                            Finished_flag = false;
                            break;
                        }
                    #endregion

                    #region case 6

                    // Fills the session table from the page text and hands it to
                    // SessionTable_Event; a badly formed row raises an exception, which is
                    // reported and ends the fill.
                    case 6:
                        {
                            try
                            {
                                dgv_Sessions.Rows.Clear();
                                // Rows end with '$', so "1|a|b|c|d|e$2|f|g|h|i|j$" splits into
                                // three pieces, the last one empty; the loop below stops one short
                                // to skip it.
                                string[] rows = WebBr.Document.ActiveElement.InnerText.Trim().Split('$');
                                for (int i = 0; i < rows.Length - 1; i++)
                                {
                                    dgv_Sessions.Rows.Add();
                                    string[] cols = rows[i].Split('|');
                                    dgv_Sessions.Rows[dgv_Sessions.Rows.Count - 1].ItemArray = new string[]{ cols[0],
                        cols[1], cols[2], cols[3], cols[4], cols[5]};
                                }
                                if (SessionTable_Event != null) SessionTable_Event(this, new SessionTable(dgv_Sessions));
                            }
                            catch (Exception ex)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\n" + ex.Message));
                            }

                            Finished_flag = false;
                            break;
                        }
                    #endregion

                    #region case 7
                    // Fills the RR table the same way as case 6, then asks for the same session's
                    // events, so a caller gets RRdataTable_Event followed by EventDataTable_Event.
                    case 7:
                        {
                            try
                            {
                                RR_dataTable.Rows.Clear();
                                string[] rows = WebBr.Document.ActiveElement.InnerText.Trim().Split('$');
                                for (int i = 0; i < rows.Length - 1; i++)
                                {
                                    RR_dataTable.Rows.Add();
                                    string[] cols = rows[i].Split('|');
                                    RR_dataTable.Rows[RR_dataTable.Rows.Count - 1].ItemArray = new string[]{ cols[0],
                        cols[1], cols[2], cols[3], cols[4], cols[5]};
                                }
                                if (RRdataTable_Event != null) RRdataTable_Event(this, new RRdataTable(RR_dataTable));

                                load_events(IDsessionToLoad);


                            }
                            catch (Exception ex)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\n" + ex.Message));
                            }


                            Finished_flag = false;
                            break;
                        }
                    #endregion

                    #region case 8

                    // On a positive ID, the session row, its records and its events get the global
                    // ID, and the next unsent session is sent. On -100 or any other reply, nothing
                    // is sent and the remaining sessions wait for the next timer tick.
                    case 8:
                        {
                            int IDOut = 0;
                            Int32.TryParse(WebBr.DocumentText, out IDOut);
                            if (IDOut > 0)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nSuccessfully uploaded old session!"));
                                IDSession_db = IDOut;
                                UpdateGobalSessionId(IDSession_local_db, IDSession_db);
                                UpdateGlobalSessionForRecords(IDSession_local_db, IDSession_db);
                                UpdateGlobalSessionForEvents(IDSession_local_db, IDSession_db);
                                Finished_flag = false;
                                UploadOldSessions();
                            }
                            else if (IDOut == -100)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nAuthentication expired. Reauthentication in progress..."));
                            }
                            else
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nUnknown connection error!"));
                            }
                            Finished_flag = false;
                            break;
                        }
                    #endregion

                    #region case 9

                    // Reply to a direct record upload; a reply that is not a positive ID stores
                    // the record again from the _temp fields so it can go up later.
                    case 9:
                        {
                            int IDOut = 0;
                            Int32.TryParse(WebBr.DocumentText, out IDOut);
                            if (IDOut > 0)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nSuccessfully uploaded RR record!"));
                            }
                            else
                            {
                                AddRecord(FS_ts_temp, ms_local_ts_temp, global_ts_temp, ms_global_ts_temp, RR_int_temp, count_temp.ToString(), IDSession_local, IDSession, 0, 2);
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nRR record stored in internal database and will be uploaded later!"));
                            }
                            Finished_flag = false;

                            if (end_of_session)
                            {
                                close_session(session_stop_time);
                                end_of_session = false;
                            }

                            break;
                        }
                    #endregion

                    #region case 10

                    // Shared by all three record kinds. On success the row is marked sent and the
                    // next record is requested; on failure the chain stops and the row keeps
                    // uploaded=0 for the next timer pass.
                    case 10:
                        {
                            int IDOut = 0;
                            Int32.TryParse(WebBr.DocumentText, out IDOut);
                            if (IDOut > 0)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nSuccessfully uploaded RR record!"));
                                MarkRecordAsUploaded(id_record_old);
                                UploadOldRecords();
                                Finished_flag = false;
                            }
                            else
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nError during uploading record. Automatic uploading will be started again later."));
                                Finished_flag = false;
                            }
                            Finished_flag = false;
                            break;
                        }
                    #endregion

                    #region case 12

                    // Baseline-event reply: on success the current event row is marked sent and
                    // UploadOldEvents sends the next one; on failure the row waits for the next
                    // timer pass.
                    case 12:
                        {
                            int IDOut = 0;
                            Int32.TryParse(WebBr.DocumentText, out IDOut);
                            if (IDOut > 0)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nSuccessfully uploaded Base Line Parameters!"));
                                MarkEventAsUploaded(id_event_old);
                                UploadOldEvents();
                                Finished_flag = false;
                            }
                            else
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nError during uploading Base Line Parameters. Automatic uploading will be started again later."));

                            }
                            Finished_flag = false;
                            break;
                        }
                    #endregion

                    #region case 13

                    // Reply for an event sent by add_old_event; it follows the same
                    // mark-then-continue rule as case 12.
                    case 13:
                        {
                            int IDOut = 0;
                            Int32.TryParse(WebBr.DocumentText, out IDOut);
                            if (IDOut > 0)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nSuccessfully uploaded Event!"));
                                MarkEventAsUploaded(id_event_old);
                                UploadOldEvents();
                                Finished_flag = false;
                            }
                            else
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nError during uploading Event. Automatic uploading will be started again later."));

                            }
                            Finished_flag = false;
                            break;
                        }
                    #endregion

                    #region case 14

                    // Any reply, success or not, moves on to the next queued close, so one failing
                    // session does not block the rest.
                    case 14:
                        {
                            int IDOut = 0;
                            Int32.TryParse(WebBr.DocumentText, out IDOut);
                            if (IDOut > 0)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nSession closed!"));
                            }
                            Finished_flag = false;
                            if (stop_dates.Count > 0) close_old_session(global_ids.Dequeue(), stop_dates.Dequeue());
                            break;
                        }
                    #endregion

                    #region case 15
                    // Three fields per row: timestamp, description and the value stored in the
                    // SecOfDay column. The trailing empty piece is skipped as in case 6.
                    case 15:
                        {
                            try
                            {
                                Event_dataTable.Rows.Clear();
                                string[] rows = WebBr.Document.ActiveElement.InnerText.Trim().Split('$');
                                for (int i = 0; i < rows.Length - 1; i++)
                                {
                                    Event_dataTable.Rows.Add();
                                    string[] cols = rows[i].Split('|');
                                    Event_dataTable.Rows[Event_dataTable.Rows.Count - 1].ItemArray = new string[]{ cols[0],
                        cols[1], cols[2]};
                                }
                                if (EventDataTable_Event != null) EventDataTable_Event(this, new EventDataTable(Event_dataTable));

                            }
                            catch (Exception ex)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\n" + ex.Message));
                            }

                            Finished_flag = false;
                            break;
                        }
                    #endregion

                    #region case 16
                    // Same row parsing as case 15, but it also skips empty pieces between '$'
                    // separators, so doubled separators do not add blank experiments.
                    case 16:
                        {
                            try
                            {
                                Experiments_dataTable.Rows.Clear();
                                string[] rows = WebBr.Document.ActiveElement.InnerText.Trim().Split('$');
                                for (int i = 0; i < rows.Length - 1; i++)
                                {
                                    if (rows[i] != "")
                                    {
                                        Experiments_dataTable.Rows.Add();
                                        string[] cols = rows[i].Split('|');
                                        Experiments_dataTable.Rows[Experiments_dataTable.Rows.Count - 1].ItemArray = new string[]{ cols[0],
                        cols[1], cols[2]};
                                    }
                                }
                                if (ExperimentsDataTable_Event != null) ExperimentsDataTable_Event(this, new ExperimentsDataTable(Experiments_dataTable));

                            }
                            catch (Exception ex)
                            {
                                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\n" + ex.Message));
                            }

                            Finished_flag = false;
                            break;
                        }
                    #endregion
                }

            }
        }

        /// <summary>
        /// Runs when a navigation completes. It only arms ProgressChanged by setting Finished_flag;
        /// the actual reply handling happens there.
        /// </summary>
        private void WebBr_Navigated(Object sender, EventArgs e)
        {
            // -100 answers every request made without a valid login; only for the sign-in itself
            // does it mean wrong credentials, and the session cases handle an expired login.
            if (WebBr.DocumentText == "-100" && type_of_request == 1)
            {
                // Returns without setting Finished_flag, so ProgressChanged never runs case 1 for
                // this reply and the upload chain does not start.
                if (DebugDB_Event != null) DebugDB_Event(this, new DebugDB("\r\nWrong username or password!"));
                return;
            }
            else
            {
                Finished_flag = true;
            }
        }
        #endregion
    }
}
