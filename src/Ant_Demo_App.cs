/*
 * The form ties three helpers together: a receiver object that raises heart-rate and foot-pod
 * events, a stress calculator that is fed each RR interval, and a database object that stores
 * records and answers queries through its own events. Start builds a fresh receiver and
 * calculator, subscribes to them, opens a database session and switches the buttons into recording
 * mode. Stop shuts the timer and receiver, closes the session and drops the receiver. Receiver
 * events pass through OnUi, and a timer copies only the new tail of each log into the log box.
 */
using System;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ZedGraph;

namespace Ant_HR_App
{
    /// <summary>
    /// The main window: records a session from the receiver, shows its readings and stress index,
    /// and stores them through DataBaseObject. Events of the receiver's thread are handed to the UI
    /// thread before they touch a control, a graph or the database.
    /// </summary>
    public partial class MainForm : Form
    {
        // Stamp of the running session, set by ANTObject; the session's data files are named by it.
        public static DateTime dateForName;

        /// <summary>
        /// Every timestamp sent to the database uses this format, which has no milliseconds, so
        /// each call passes the milliseconds as a separate string.
        /// </summary>
        const string StampFormat = "yyyy-MM-dd HH:mm:ss";

        private DataBaseObject db;
        private ANTObject ant;
        private StressObject stress;
        /// <summary>
        /// Set from the first-beat event. Receiver times, given in seconds, are added to it to get
        /// absolute stamps.
        /// </summary>
        private DateTime firstBeatTime;
        /// <summary>
        /// The receiver time, in seconds, of the latest RR interval. The stress averages are
        /// plotted at this time.
        /// </summary>
        private double lastBeatTime;
        /// <summary>
        /// Holds text from the form's own messages and from database debug events. It only grows,
        /// which lets NotShown track it by length.
        /// </summary>
        private string log = "";
        // How much of the form's log and of the receiver's three logs the log box already shows.
        private int logShown, antLogShown, antLogFPShown, antLogDeviceShown;
        private LineItem rrCurve, stepsCurve, rrAvgCurve, hrvAvgCurve, stressCurve, sessionCurve;

        public MainForm()
        {
            InitializeComponent();
            SetTitles(zedGraphRecording.GraphPane, "Recording", "RR interval [ms]", "Steps");
            SetTitles(zedGraphStress.GraphPane, "Stress", "RR and HRV average [ms]", "Stress index");
            rrCurve = zedGraphRecording.GraphPane.AddCurve("RR interval [ms]", new PointPairList(), Color.Red, SymbolType.None);
            stepsCurve = zedGraphRecording.GraphPane.AddCurve("Steps", new PointPairList(), Color.Blue, SymbolType.Circle);
            // Steps go on the right-hand axis, which the next line makes visible. RR intervals
            // stay on the left.
            stepsCurve.IsY2Axis = true;
            zedGraphRecording.GraphPane.Y2Axis.IsVisible = true;
            rrAvgCurve = zedGraphStress.GraphPane.AddCurve("RR average", new PointPairList(), Color.Red, SymbolType.None);
            hrvAvgCurve = zedGraphStress.GraphPane.AddCurve("HRV average", new PointPairList(), Color.Green, SymbolType.None);
            stressCurve = zedGraphStress.GraphPane.AddCurve("Stress index", new PointPairList(), Color.Black, SymbolType.None);
            stressCurve.IsY2Axis = true;
            zedGraphStress.GraphPane.Y2Axis.IsVisible = true;
            SetTitles(zedGraphSession.GraphPane, "Session on the server", "RR interval [ms]", "");
            sessionCurve = zedGraphSession.GraphPane.AddCurve("RR interval [ms]", new PointPairList(), Color.Red, SymbolType.None);

            db = new DataBaseObject();
            // Database handlers are attached directly rather than through OnUi, so they run on
            // whichever thread the database object raises them.
            db.DebugDB_Event += (s, e) => log += e.dbg;
            db.UserPassReturn_Event += (s, e) =>
            {
                textBoxUser.Text = e.user;
                textBoxPassword.Text = e.pass;
                // The device number goes back into the box that Start parses.
                textBoxHRNumber.Text = e.HRdeviceID.ToString();
            };
            db.SessionTable_Event += (s, e) => dataGridViewSessions.DataSource = e.Sessions;
            db.RRdataTable_Event += (s, e) => SessionIntervals(e.RRdata);
            db.EventDataTable_Event += (s, e) =>
            {
                listBoxEvents.Items.Clear();
                foreach (DataRow row in e.EventData.Rows) listBoxEvents.Items.Add(row["Timestamp"] + " " + row["Description"]);
            };
            db.ExperimentsDataTable_Event += (s, e) =>
            {
                comboBoxExperiment.DisplayMember = "Name";
                comboBoxExperiment.ValueMember = "ID_Experiment";
                comboBoxExperiment.DataSource = e.ExperimentsData;
            };
            // The constructor read the settings before anyone listened.
            db.load_connection_settings();
        }

        private static void SetTitles(GraphPane pane, string title, string y, string y2)
        {
            pane.Title.Text = title;
            pane.XAxis.Title.Text = "Time [s]";
            pane.YAxis.Title.Text = y;
            pane.Y2Axis.Title.Text = y2;
        }

        private static string Stamp(DateTime time)
        {
            return time.ToString(StampFormat);
        }

        // Runs the handler on the UI thread, for the running recording only.
        private void OnUi<T>(object sender, T e, Action<T> handler)
        {
            // BeginInvoke queues the call and returns, so the receiver's thread never waits on the
            // UI. The sender check happens when the delegate runs, not when it is queued. Events
            // still queued after Stop nulls ant, or after a new Start replaces it, are therefore
            // dropped.
            BeginInvoke(new Action(() => { if (sender == ant) handler(e); }));
        }

        private static void Redraw(ZedGraphControl graph)
        {
            // AxisChange rescales the axes to fit the new points, and Invalidate requests a
            // repaint.
            graph.AxisChange();
            graph.Invalidate();
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            // An unchecked device keeps number 0. TryParse rejects values outside the ushort
            // range, such as "70000" or "-1", and Start then returns before clearing any curve or
            // creating a receiver.
            ushort hrNumber = 0, fpNumber = 0;
            if ((checkBoxHR.Checked && !ushort.TryParse(textBoxHRNumber.Text, out hrNumber)) ||
                (checkBoxFP.Checked && !ushort.TryParse(textBoxFPNumber.Text, out fpNumber)))
            {
                log += "\r\nA device number must be a number from 0 to 65535.";
                return;
            }
            // sessionCurve is left alone because it shows data loaded from the server, not the
            // recording.
            foreach (LineItem curve in new[] { rrCurve, stepsCurve, rrAvgCurve, hrvAvgCurve, stressCurve }) curve.Clear();

            ant = new ANTObject(checkBoxHR.Checked, checkBoxFP.Checked, hrNumber, fpNumber);
            // A new receiver's logs start empty, so their shown-counters reset. The form's own
            // logShown is kept because log carries on.
            antLogShown = antLogFPShown = antLogDeviceShown = 0;
            ant.First_RR_Interval_Detected_Event += (s, a) => OnUi(s, a, b => firstBeatTime = b.PC_time);
            ant.RR_Interval_Detected_Event += (s, a) => OnUi(s, a, RRIntervalDetected);
            ant.Missed_RR_Interval_Event += (s, a) => OnUi(s, a, b => labelMissed.Text = "Missed: " + b.total_missed);
            ant.Debug_Event += (s, a) => OnUi(s, a, b => log += b.dbg);
            ant.Steps_Detected_Event += (s, a) => OnUi(s, a, b => labelSteps.Text = "Steps: " + b.totalSteps);
            ant.Steps_Agregated_Event += (s, a) => OnUi(s, a, StepsAgregated);
            ant.Cadence_Detected_Event += (s, a) => OnUi(s, a, CadenceDetected);
            // The step timer writes to the steps file, which only a foot pod session opens.
            if (checkBoxFP.Checked)
            {
                ant.setTimerInterval(10000);
                ant.startTimer();
            }

            stress = new StressObject();
            stress.RR_HRV_avg_CalculatedEvent += (s, a) =>
            {
                rrAvgCurve.AddPoint(lastBeatTime, a.rr_avg);
                hrvAvgCurve.AddPoint(lastBeatTime, a.hrv_avg);
                Redraw(zedGraphStress);
            };
            stress.StressIndexCalculatedEvent += (s, a) =>
            {
                stressCurve.AddPoint(a.time, a.stress_ind);
                Redraw(zedGraphStress);
            };
            stress.Base_Line_CalculatedEvent += (s, a) => BaseLineCalculated(a);

            // dateForName is read only after the ANTObject is constructed, so the session name and
            // stamp match that receiver's data files. Convert.ToString turns a null SelectedValue
            // into an empty string.
            db.create_session("Session " + Stamp(dateForName), Stamp(dateForName), Convert.ToString(comboBoxExperiment.SelectedValue), textBoxNote.Text);
            // Start stays disabled while recording, so a second receiver cannot replace the first
            // without going through Stop.
            SetRecording(true);
        }

        private void RRIntervalDetected(RR_Interval_Detected e)
        {
            rrCurve.AddPoint(e.time, e.RR_interval);
            Redraw(zedGraphRecording);
            labelHR.Text = "HR: " + e.HR;

            lastBeatTime = e.time;
            // The cast drops the fraction (812.6 becomes 812) for the stress calculator only. The
            // curve and the database keep the full value.
            stress.AddRRinterval((int)e.RR_interval, e.time);

            // Both offsets are seconds counted from the first beat. For example, if the first beat
            // was at 10:00:00.000 and e.time is 12.345, the stamp is "…10:00:12" and the
            // millisecond string is "345". The interval is written with the invariant culture so
            // its decimal mark is always a dot.
            DateTime strapTime = firstBeatTime.AddSeconds(e.time);
            DateTime pcTime = firstBeatTime.AddSeconds(e.PC_time);
            db.add_RR_record(Stamp(strapTime), strapTime.Millisecond.ToString(), Stamp(pcTime), pcTime.Millisecond.ToString(),
                e.RR_interval.ToString(CultureInfo.InvariantCulture), e.HR);
        }

        private void StepsAgregated(Steps_Agregated e)
        {
            // The curve uses the receiver's time, but the database record is stamped with the
            // current PC time, passed in both time slots.
            stepsCurve.AddPoint(e.time, e.currentSteps);
            Redraw(zedGraphRecording);
            DateTime now = DateTime.Now;
            db.add_AcclData_record(Stamp(now), now.Millisecond.ToString(), Stamp(now), now.Millisecond.ToString(), e.currentSteps.ToString(), e.currentSteps);
        }

        private void CadenceDetected(Cadence_Detected e)
        {
            labelCadence.Text = "Cadence: " + e.currentCadence;
            // Cadence is stamped with the receiver's PC_time, which is a DateTime here rather than
            // seconds.
            db.add_GenarlData_record(Stamp(e.PC_time), e.PC_time.Millisecond.ToString(), Stamp(e.PC_time), e.PC_time.Millisecond.ToString(),
                e.currentCadence.ToString(), e.currentCadence);
        }

        private void BaseLineCalculated(Base_Line_Calculated e)
        {
            // Five values are joined in the invariant culture. For example, a=1.5, b=-0.2, mean
            // 812, deviation 35.1 and RMSSD 40.2 give "1.5;-0.2;812;35.1;40.2".
            string parameters = string.Join(";", new[] { e.a, e.b, e.mean_rr, e.stand_dev_rr, e.rmssd_rr }
                .Select(v => v.ToString(CultureInfo.InvariantCulture)));
            db.add_BaseLine_event("Base line", Stamp(DateTime.Now), parameters);
            // Putting a and b into the boxes lets the user edit them and re-apply them with the
            // base-line button.
            textBoxA.Text = e.a.ToString(CultureInfo.InvariantCulture);
            textBoxB.Text = e.b.ToString(CultureInfo.InvariantCulture);
        }

        private void buttonSetBaseLine_Click(object sender, EventArgs e)
        {
            double a, b;
            // Only a dot works as the decimal mark: "1,5" fails to parse because
            // NumberStyles.Float does not allow thousands separators. The button is enabled only
            // while recording.
            if (double.TryParse(textBoxA.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out a) &&
                double.TryParse(textBoxB.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out b))
                stress.set_base_line(a, b);
            else
                log += "\r\nThe base line's a and b must be numbers.";
        }

        private void buttonAddEvent_Click(object sender, EventArgs e)
        {
            db.add_event(textBoxEvent.Text, Stamp(DateTime.Now), "");
        }

        private void buttonConnect_Click(object sender, EventArgs e)
        {
            int hrNumber;
            // If parsing fails, hrNumber stays 0 and 0 is saved.
            int.TryParse(textBoxHRNumber.Text, out hrNumber);
            // The settings are saved and the credentials set before authenticating, so
            // authentication uses what was just entered.
            db.saveDataBaseConnectionSettingd(textBoxUser.Text, textBoxPassword.Text, hrNumber);
            db.SetUserPassword(textBoxUser.Text, textBoxPassword.Text);
            db.authenticate_to_database();
        }

        private void buttonCloseSessions_Click(object sender, EventArgs e)
        {
            db.CloseOldSessions();
        }

        private void buttonSessions_Click(object sender, EventArgs e)
        {
            db.load_sessions();
        }

        private void buttonLoad_Click(object sender, EventArgs e)
        {
            // The result does not come back here. It arrives later through RRdataTable_Event and
            // is drawn by SessionIntervals.
            if (dataGridViewSessions.CurrentRow != null)
                db.load_rr_intervals(Convert.ToString(dataGridViewSessions.CurrentRow.Cells["ID_Session"].Value));
        }

        private void buttonExperiments_Click(object sender, EventArgs e)
        {
            db.load_experimets();
        }

        // Draws a loaded session's intervals at their strap time, in seconds from the first.
        private void SessionIntervals(DataTable intervals)
        {
            sessionCurve.Clear();
            // DateTime.MinValue marks that no row has been accepted yet.
            DateTime first = DateTime.MinValue;
            foreach (DataRow row in intervals.Rows)
            {
                DateTime time;
                double ms, interval;
                // A row is skipped if any of its three fields fails to parse, and a skipped row
                // cannot become the first point.
                if (DateTime.TryParse(Convert.ToString(row["FS_timestamp"]), CultureInfo.InvariantCulture, DateTimeStyles.None, out time) &&
                    double.TryParse(Convert.ToString(row["FS_ms"]), NumberStyles.Float, CultureInfo.InvariantCulture, out ms) &&
                    double.TryParse(Convert.ToString(row["Value_text"]), NumberStyles.Float, CultureInfo.InvariantCulture, out interval))
                {
                    time = time.AddMilliseconds(ms);
                    if (first == DateTime.MinValue) first = time;
                    // For example, if the first row is 10:00:00 plus 200 ms and the next is
                    // 10:00:01 plus 50 ms, the next point is plotted at 0.85 s.
                    sessionCurve.AddPoint((time - first).TotalSeconds, interval);
                }
            }
            Redraw(zedGraphSession);
        }

        private void buttonStop_Click(object sender, EventArgs e)
        {
            // ant is set here because Stop is enabled only while recording.
            ant.stopTimer();
            ant.Stop();
            db.close_session(Stamp(DateTime.Now));
            // Flushes the receiver's logs one last time, because once ant is null the timer no
            // longer reads them.
            timerLog_Tick(this, EventArgs.Empty);
            // With ant null, OnUi drops any events still queued from this receiver.
            ant = null;
            SetRecording(false);
        }

        private void SetRecording(bool recording)
        {
            buttonStart.Enabled = !recording;
            buttonStop.Enabled = buttonAddEvent.Enabled = buttonSetBaseLine.Enabled = recording;
        }

        private void timerLog_Tick(object sender, EventArgs e)
        {
            string added = NotShown(log, ref logShown);
            // Receiver logs are read only while a receiver exists.
            if (ant != null) added += NotShown(ant.Log, ref antLogShown) + NotShown(ant.LogFP, ref antLogFPShown) + NotShown(ant.LogDevice, ref antLogDeviceShown);
            if (added.Length > 0) textBoxLog.AppendText(added);
        }

        // The logs only grow at their end, so what is past the shown length is new.
        private static string NotShown(string text, ref int shown)
        {
            // When shown equals the length, Substring returns an empty string, so an unchanged log
            // adds nothing.
            string added = text.Substring(shown);
            shown = text.Length;
            return added;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // A running recording is stopped first, so its session is closed before the database
            // object is disposed.
            if (ant != null) buttonStop_Click(this, EventArgs.Empty);
            ((IDisposable)db).Dispose();
        }
    }

    /// <summary>
    /// Carries debug text that the form appends to its log.
    /// </summary>
    public class DebugDB : EventArgs
    {
        public String dbg;

        public DebugDB(String dbg_arg)
        {
            dbg = dbg_arg;
        }
    }
    public class UserPassReturn : EventArgs
    {
        public String user;
        public String pass;
        public int HRdeviceID;
        public Boolean uploadData;

        /// <summary>
        /// The text is parsed as a ushort, so a non-number or a value outside 0–65535 (such as
        /// "70000") throws, the exception is swallowed, and HRdeviceID stays 0. uploadData is not
        /// set here.
        /// </summary>
        public UserPassReturn(String usr_arg, String pass_arg, String HRdeviceID_arg)
        {
            user = usr_arg;
            pass = pass_arg;
            try{
                HRdeviceID = ushort.Parse(HRdeviceID_arg);
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Becomes the data source of the sessions grid, where buttonLoad reads the ID_Session column
    /// of the selected row.
    /// </summary>
    public class SessionTable : EventArgs
    {
        public System.Data.DataTable Sessions;

        public SessionTable(System.Data.DataTable Sessions_arg)
        {
            Sessions = Sessions_arg;
        }
    }
    /// <summary>
    /// SessionIntervals reads the FS_timestamp, FS_ms and Value_text columns of each row.
    /// </summary>
    public class RRdataTable : EventArgs
    {
        public System.Data.DataTable RRdata;

        public RRdataTable(System.Data.DataTable RRdata_arg)
        {
            RRdata = RRdata_arg;
        }
    }
    /// <summary>
    /// Each row's Timestamp and Description columns are joined into one list-box line.
    /// </summary>
    public class EventDataTable : EventArgs
    {
        public System.Data.DataTable EventData;

        public EventDataTable(System.Data.DataTable EventData_arg)
        {
            EventData = EventData_arg;
        }
    }

    /// <summary>
    /// The experiment box shows Name, and its ID_Experiment value is passed to create_session.
    /// </summary>
    public class ExperimentsDataTable : EventArgs
    {
        public System.Data.DataTable ExperimentsData;

        public ExperimentsDataTable(System.Data.DataTable ExperimentsData_arg)
        {
            ExperimentsData = ExperimentsData_arg;
        }
    }
}
