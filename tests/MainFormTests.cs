/*
 * Drives MainForm as a user would: shows it, sets check boxes and text boxes found by name, clicks
 * buttons with PerformClick, and waits with TestSupport.Until, whose message pumping lets the
 * form's updates run. Packets come from replay files, partly built with Beat, and results are read
 * from labels, the stress graph, the local AppData.db and the data files. The last test checks
 * that a device number that is not a number starts no session.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Ant_HR_App.Tests
{
    public class MainFormTests : IDisposable
    {
        private readonly MainForm form = new MainForm();

        public MainFormTests()
        {
            form.Show();
        }

        public void Dispose()
        {
            form.Close();
        }

        private T Find<T>(string name) where T : Control
        {
            // Searches nested controls too; a missing name throws on index 0 of the empty result.
            return (T)form.Controls.Find(name, true)[0];
        }

        private void Click(string name)
        {
            Find<Button>(name).PerformClick();
        }

        private static long LastSession()
        {
            // ifnull gives 0 on an empty table, so before and after counts still compare.
            return Convert.ToInt64(TestSupport.Scalar("select ifnull(max(id_local), 0) from sessions"));
        }

        private void StartRecording(bool heartStrap, bool footPod)
        {
            Find<CheckBox>("checkBoxHR").Checked = heartStrap;
            Find<CheckBox>("checkBoxFP").Checked = footPod;
            Find<TextBox>("textBoxHRNumber").Text = "1";
            Click("buttonStart");
        }

        private static string Beat(int delay, int count, int ticks, int hr)
        {
            // Beat(300, 1, 1024, 70) gives "300 0 4E 04 FF 00 00 00 04 01 46": ticks 0x0400 are
            // split low byte then high byte, count and heart rate follow.
            return string.Format("{0} 0 4E 04 FF 00 00 {1:X2} {2:X2} {3:X2} {4:X2}", delay, ticks & 255, (ticks >> 8) & 255, count & 255, hr);
        }

        [Fact]
        public void ARecordingLeavesASessionWithItsRecordsAndDataFiles()
        {
            // Channel 1 lines carry cadence bytes 38 and 3A, 56 and 58; beats tick 1024 apart, so
            // each interval is 1 s.
            TestSupport.Replay(
                Beat(300, 1, 1024, 70), "0 1 4E 02 FF FF 38 01 66 FF 00",
                Beat(50, 2, 2048, 71), Beat(50, 3, 3072, 72), "0 1 4E 02 FF FF 3A 01 66 FF 00");
            StartRecording(true, true);
            long session = LastSession();

            // The labels show the last beat's 72 and the last cadence of 58.
            Assert.True(TestSupport.Until(() => Find<Label>("labelHR").Text == "HR: 72" && Find<Label>("labelCadence").Text == "Cadence: 58"));
            Click("buttonStop");

            Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d$", (string)TestSupport.Scalar("select stop_date from sessions where id_local=" + session));
            // Three beats give two intervals, since the first beat only sets the starting point.
            Assert.Equal(2L, TestSupport.Scalar("select count(*) from records where id_signal=2 and id_session_local=" + session));
            Assert.Equal("72", TestSupport.Scalar("select Value_double from records where id_signal=2 and id_session_local=" + session + " order by id desc"));
            Assert.Equal(2L, TestSupport.Scalar("select count(*) from records where id_signal=12 and id_session_local=" + session));
            // Each file has a header line and two data lines.
            Assert.Equal(3, File.ReadAllLines(TestSupport.DataFile("_RR.txt")).Length);
            Assert.Equal(3, File.ReadAllLines(TestSupport.DataFile("_CD.txt")).Length);
        }

        [Fact]
        public void IntervalsReachAStressIndexOnceABaseLineIsSet()
        {
            // 130 beats 5 ms apart in the replay, each 1024 ticks after the last, so every
            // interval is 1000 ms at 60 beats per minute.
            TestSupport.Replay(Enumerable.Range(1, 130).Select(i => Beat(5, i, i * 1024, 60)).ToArray());
            StartRecording(true, false);
            Find<TextBox>("textBoxA").Text = "0.5";
            Find<TextBox>("textBoxB").Text = "-400";
            Click("buttonSetBaseLine");

            // The graph's curve list is looked up by the curve's label.
            var stress = ((ZedGraph.ZedGraphControl)Find<Control>("zedGraphStress")).GraphPane.CurveList["Stress index"];
            Assert.True(TestSupport.Until(() => stress.Points.Count > 0));
            Click("buttonStop");
        }

        [Fact]
        public void AnEventLandsInTheEventsTable()
        {
            TestSupport.Replay("# no packets");
            StartRecording(true, false);
            Find<TextBox>("textBoxEvent").Text = "Stairs";
            Click("buttonAddEvent");
            Click("buttonStop");

            Assert.Equal("Stairs", TestSupport.Scalar("select Description from events where IDSess_local=" + LastSession()));
        }

        [Fact]
        public void ADeviceNumberThatIsNotANumberStartsNothing()
        {
            long before = LastSession();
            Find<TextBox>("textBoxHRNumber").Text = "strap";
            Click("buttonStart");

            Assert.Equal(before, LastSession());
            Assert.False(Find<Button>("buttonStop").Enabled);
            Assert.True(TestSupport.Until(() => Find<TextBox>("textBoxLog").Text.Contains("must be a number")));
        }
    }
}
