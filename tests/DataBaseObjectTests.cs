/*
 * Runs DataBaseObject against a local admin_server.py started for each test on a free loopback
 * port with its own throwaway SQLite file, then checks both the local AppData.db and the server's
 * database. Each test empties the local sessions, records and events tables, signs in through
 * Connect as the main window does, and waits for lines in the debug text collected from
 * DebugDB_Event, where the object reports the server's answers as they arrive. The tests cover
 * sign-in, uploading offline sessions, closing sessions on the server, a rejected record kept for
 * later, and loading tables back.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Ant_HR_App.Tests
{
    // DataBaseObject against the admin.php stand-in, called as the main window calls it.
    public class DataBaseObjectTests : IDisposable
    {
        private readonly Process server;
        /// <summary>
        /// A new file name for each test instance, so each server starts from its own database;
        /// Dispose deletes it.
        /// </summary>
        private readonly string serverDb = Path.GetFullPath("admin_test_" + Guid.NewGuid().ToString("N") + ".db");
        private readonly DataBaseObject db;
        private string log = "";

        public DataBaseObjectTests()
        {
            // Each test starts from an empty local database, as a new install does.
            foreach (string table in new[] { "sessions", "records", "events" })
                TestSupport.Scalar("delete from " + table);

            // Port 0 lets the system pick a free port; the listener is stopped again so the server
            // can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = Process.Start(new ProcessStartInfo("python3", "admin_server.py --port " + port + " --db " + serverDb) { UseShellExecute = false });
            // Waits, up to the default 10 s, until the server accepts connections, so the first
            // request does not fail.
            Assert.True(TestSupport.Until(() =>
            {
                try { new TcpClient("127.0.0.1", port).Close(); return true; }
                catch (SocketException) { return false; }
            }));

            db = new DataBaseObject();
            // Set after construction; being static, it holds for every DataBaseObject in the run.
            DataBaseObject.serverAddress = "http://127.0.0.1:" + port + "/health_monitoring/admin.php";
            // The log only grows, so checks for a line also see lines from earlier steps of the
            // same test.
            db.DebugDB_Event += (s, e) => log += e.dbg;
        }

        public void Dispose()
        {
            ((IDisposable)db).Dispose();
            // The server is stopped and awaited before its database file is deleted, so the
            // process no longer has the file open.
            server.Kill();
            server.WaitForExit();
            File.Delete(serverDb);
        }

        private void Connect(string password)
        {
            // The window calls on the UI thread, whose context runs the browser's events.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // These values end up in config/database_connection.dat, one per line, as the first
            // test checks.
            db.saveDataBaseConnectionSettingd("demo", password, 1);
            db.SetUserPassword("demo", password);
            db.authenticate_to_database();
        }

        private object ServerScalar(string sql)
        {
            return TestSupport.Scalar(sql, serverDb);
        }

        // A session recorded while offline, with two beats and an event, uploaded on connecting.
        private long RecordAndUpload(bool closeFirst)
        {
            // Recorded with no sign-in, so every row starts with uploaded=0.
            db.create_session("Test session", "2026-12-18 10:00:00", "2", "note");
            long local = Convert.ToInt64(TestSupport.Scalar("select max(id_local) from sessions"));
            db.add_RR_record("2026-12-18 10:00:01", "250", "2026-12-18 10:00:01", "300", "810", 74);
            db.add_RR_record("2026-12-18 10:00:02", "60", "2026-12-18 10:00:02", "110", "805", 75);
            db.add_event("Stairs", "2026-12-18 10:01:02", "");
            if (closeFirst) db.close_session("2026-12-18 10:30:00");
            Connect("demo");
            // The events line is the last of the upload, so the session's global id is in place
            // once it shows; the log is the failure message.
            Assert.True(TestSupport.Until(() => log.Contains("All Events uploaded!")), log);
            return Convert.ToInt64(TestSupport.Scalar("select id_global from sessions where id_local=" + local));
        }

        [Fact]
        public void AWrongPasswordIsRefusedAndTheRightOneSignsIn()
        {
            // The password holds +, & and #, which a URL query would turn into a space, a
            // separator and a fragment if sent unescaped.
            ServerScalar("update users set password='a+b&c#d' where username='demo'");
            Connect("wrong");
            Assert.True(TestSupport.Until(() => log.Contains("Wrong username or password!")), log);
            Assert.DoesNotContain("User successfully authenticated!", log);

            Connect("a+b&c#d");
            Assert.True(TestSupport.Until(() => log.Contains("User successfully authenticated!")), log);
            Assert.Equal(new[] { "demo", "a+b&c#d", "1" }, File.ReadAllLines("config/database_connection.dat"));
        }

        [Fact]
        public void ALocalSessionWithItsRecordsAndEventReachesTheServer()
        {
            long global = RecordAndUpload(true);

            Assert.True(global > 0);
            Assert.Equal(0L, TestSupport.Scalar("select count(*) from sessions where uploaded=0"));
            Assert.Equal(0L, TestSupport.Scalar("select count(*) from records where uploaded=0"));
            Assert.Equal(0L, TestSupport.Scalar("select count(*) from events where uploaded=0"));
            Assert.Equal("2026-12-18 10:30:00", ServerScalar("select stop_date from sessions where id=" + global));
            // The fifth argument of add_RR_record, 810 and 805, is what the server stores as the
            // record's text value.
            Assert.Equal("810|805", ServerScalar("select group_concat(value_text, '|') from records where kind='rr' and id_session=" + global));
            Assert.Equal("Stairs", ServerScalar("select description from events where id_session=" + global));
        }

        [Fact]
        public void ClosingOldSessionsSetsTheStopDateOnTheServer()
        {
            // Closed before the upload, so RecordAndUpload leaves only the new session open and
            // the server's stop date for it stays empty.
            db.create_session("Earlier session", "2026-12-18 09:00:00", "1", "");
            db.close_session("2026-12-18 09:30:00");
            long global = RecordAndUpload(false);
            Assert.Equal("", ServerScalar("select stop_date from sessions where id=" + global));

            // The close is stored locally first; CloseOldSessions then sends it, and the server's
            // stop date changes some time later.
            db.close_session("2026-12-18 10:45:00");
            db.CloseOldSessions();
            Assert.True(TestSupport.Until(() => "2026-12-18 10:45:00".Equals(ServerScalar("select stop_date from sessions where id=" + global))));
            // Each session's close is answered, not only the last one's.
            Assert.True(TestSupport.Until(() => log.Split(new[] { "Session closed!" }, StringSplitOptions.None).Length == 3), log);
        }

        [Fact]
        public void ARejectedRecordWaitsForTheNextUploadRound()
        {
            // A record of a session uploaded under an earlier sign-in, sent by the 5-minute round with no sign-in now.
            db.create_session("Test session", "2026-12-18 10:00:00", "2", "");
            db.add_RR_record("2026-12-18 10:00:01", "250", "2026-12-18 10:00:01", "300", "810", 74);
            // Marks the session as already on the server without signing in, so the server rejects
            // the record.
            TestSupport.Scalar("update sessions set id_global=1, uploaded=1");
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            db.UploadOldSessions();

            Assert.True(TestSupport.Until(() => log.Contains("Automatic uploading will be started again later.")), log);
            // The wait is meant to time out; its result is ignored.
            TestSupport.Until(() => false, 1000); // a second more, in which the record is not sent again
            Assert.Single(log.Split('\n'), line => line.StartsWith("Error during uploading record."));
            // The rejected record stays marked as not uploaded.
            Assert.Equal(0L, TestSupport.Scalar("select uploaded from records"));
        }

        [Fact]
        public void SessionsIntervalsEventsAndExperimentsComeBackAsTables()
        {
            long global = RecordAndUpload(true);
            DataTable sessions = null, intervals = null, events = null, experiments = null;
            db.SessionTable_Event += (s, e) => sessions = e.Sessions;
            db.RRdataTable_Event += (s, e) => intervals = e.RRdata;
            db.EventDataTable_Event += (s, e) => events = e.EventData;
            db.ExperimentsDataTable_Event += (s, e) => experiments = e.ExperimentsData;

            db.load_sessions();
            Assert.True(TestSupport.Until(() => sessions != null));
            // The global id is compared as text in the filter.
            DataRow session = sessions.Select("ID_Session='" + global + "'")[0];
            Assert.Equal(new object[] { global.ToString(), "Session on 2026-12-18 10:00:00", "", "2026-12-18 10:00:00", "2026-12-18 10:30:00", "note" }, session.ItemArray);

            db.load_rr_intervals(global.ToString());
            // Intervals is read once events has arrived, so this relies on the RR table coming no
            // later than the events table.
            Assert.True(TestSupport.Until(() => events != null));
            Assert.Equal(new object[] { "2026-12-18 10:00:02", "60", "2026-12-18 10:00:02", "110", "805", "75" }, intervals.Rows[1].ItemArray);
            Assert.Equal(new object[] { "2026-12-18 10:01:02", "Stairs", "36062" }, events.Rows[0].ItemArray);

            db.load_experimets();
            Assert.True(TestSupport.Until(() => experiments != null));
            // This row comes from the server's own data, not from the test.
            Assert.Equal(new object[] { "2", "Walk", "Walking at an easy pace" }, experiments.Rows[1].ItemArray);
        }
    }
}
