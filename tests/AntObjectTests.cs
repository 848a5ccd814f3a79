/*
 * Feeds ANTObject replayed receiver packets through TestSupport.Replay, waits with
 * TestSupport.Until for the events it raises, then checks those events and the text files it
 * writes under data. The heart strap test checks intervals, heart rate and a missed-beat report;
 * the foot pod test checks stride totals, timer-driven aggregates and the cadence and stride
 * files; a third checks the log when no replay is set. Each test calls Stop before reading the
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Ant_HR_App.Tests
{
    public class AntObjectTests
    {
        [Fact]
        public void HeartStrapPacketsGiveIntervalsAcrossAWrapAndASkippedBeat()
        {
            // Each line is a delay, a channel and the packet bytes, laid out as MainFormTests.Beat
            // builds them: tick bytes FC 00 read as 0xFC00 = 64512 ticks, which is 63000 ms, so a
            // tick is 1/1024 s.
            TestSupport.Replay(
                "# beat times 63000 ms (count 1, only a reference), then 0 after the 16-bit wrap, a repeat, a skipped count, 3000 ms",
                "300 0 4E 04 FF 00 00 00 FC 01 4B",
                "50 0 4E 04 FF 00 00 00 00 02 4C",
                "50 0 4E 04 FF 00 00 00 00 02 4C",
                "50 0 4E 04 FF 00 00 00 08 04 4D",
                "50 0 4E 04 FF 00 00 00 0C 05 4E");
            // Both the handler and the Until check lock the list, so the count is never read while
            // an add is under way.
            var intervals = new List<RR_Interval_Detected>();
            var missed = new List<Missed_RR_Interval>();
            ANTObject ant = new ANTObject(true, false, 1, 0);
            ant.RR_Interval_Detected_Event += (s, e) => { lock (intervals) intervals.Add(e); };
            ant.Missed_RR_Interval_Event += (s, e) => missed.Add(e);

            Assert.True(TestSupport.Until(() => { lock (intervals) return intervals.Count == 2; }));
            ant.Stop();

            // The wrap beat gives 65536 − 64512 = 1024 ticks = 1000 ms at time 0; the repeat adds
            // nothing; count 5 at 3072 ticks gives another 1000 ms at 3072 / 1024 = 3 s, with HR
            // byte 4E = 78.
            Assert.Equal(new[] { 0.0, 3.0 }, intervals.ConvertAll(e => e.time));
            Assert.Equal(new[] { 1000.0, 1000.0 }, intervals.ConvertAll(e => e.RR_interval));
            Assert.Equal(78, intervals[1].HR);
            Assert.Single(missed);
            // Count 2 jumps to 4, so one beat is reported missing between sequence numbers 2 and
            // 4.
            Assert.Equal(new[] { 1, 2, 4 }, new[] { missed[0].total_missed, missed[0].old_seq_num, missed[0].new_seq_num });
            // A header line, then one "time, interval" line for each interval raised.
            Assert.Equal(new[] { "t,rr", "0, 1000", "3, 1000" }, File.ReadAllLines(TestSupport.DataFile("_RR.txt")));
        }

        [Fact]
        public void WithoutAReceiverTheLogSaysNoDevice()
        {
            // With no replay file set, the object has no packet source.
            Environment.SetEnvironmentVariable("ANT_REPLAY", null);
            ANTObject ant = new ANTObject(true, false, 0, 0);
            ant.Stop();
            Assert.Contains("Could not connect to any devices", ant.Log);
            // Stop still closes the data file, with what was written.
            Assert.Equal(new[] { "t,rr" }, File.ReadAllLines(TestSupport.DataFile("_RR.txt")));
        }

        [Fact]
        public void AFootPodSessionCountsStridesInSecondsSinceItsStart()
        {
            // Stride counts 05, 07, 0A give totals 2 and then 5; page 2's byte 38 is a cadence of
            // 56.
            TestSupport.Replay(
                "# page 1: byte 3 distance, byte 6 stride count; page 2: byte 3 cadence",
                "300 1 4E 01 00 00 10 01 66 05 08",
                "50 1 4E 01 00 00 20 01 66 07 08",
                "50 1 4E 02 FF FF 38 01 66 FF 00",
                "50 1 4E 01 00 00 35 01 66 0A 08");
            var totals = new List<int>();
            var aggregated = new List<Steps_Agregated>();
            ANTObject ant = new ANTObject(false, true, 0, 1);
            ant.Steps_Detected_Event += (s, e) => { lock (totals) totals.Add(e.totalSteps); };
            ant.Steps_Agregated_Event += (s, e) => aggregated.Add(e);
            // A 100 ms timer drives the aggregated-steps events checked below.
            ant.setTimerInterval(100);
            ant.startTimer();

            Assert.True(TestSupport.Until(() => { lock (totals) return totals.Count == 2; } ));
            Assert.True(TestSupport.Until(() => aggregated.Exists(e => e.currentSteps > 0)));
            ant.stopTimer();
            ant.Stop();

            Assert.Equal(new[] { 2, 5 }, totals);
            // Aggregate times are seconds since the session's start, so they stay small.
            Assert.All(aggregated, e => Assert.InRange(e.time, 0, 10));
            string[] cadence = File.ReadAllLines(TestSupport.DataFile("_CD.txt"));
            Assert.Equal(2, cadence.Length);
            Assert.Equal("56", cadence[1].Split(',')[1].Trim());
            Assert.InRange(double.Parse(cadence[1].Split(',')[0]), 0, 10);
            Assert.InRange(double.Parse(File.ReadAllLines(TestSupport.DataFile("_ST.txt"))[1].Split(',')[0]), 0, 10);
            // The device log records the reset command.
            Assert.Contains("RESET_CMD", ant.LogDevice);
        }
    }
}
