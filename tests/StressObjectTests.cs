/*
 * Feeds StressObject 1500 synthetic RR intervals and checks that it raises a single base-line fit,
 * whose slope equals a least-squares slope the test recomputes from the averages it was sent and
 * whose mean matches the first 120 s of beats. It then checks that stress indexes follow, the
 * first one equal to a distance-from-line formula evaluated on the newest average at that moment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Ant_HR_App.Tests
{
    public class StressObjectTests
    {
        // At 850 ms the 300 s base line holds about 350 beats; at 375 ms (160 bpm) the 120 s window holds about 320.
        [Theory]
        [InlineData(850, 150)]
        [InlineData(375, 50)]
        public void AnAcceptedBaseLineFitIsRaisedOnceAndStressIndexesFollow(double middle, double swing)
        {
            var stress = new StressObject();
            var baseLines = new List<Base_Line_Calculated>();
            var indexes = new List<StressIndexCalculated>();
            var averages = new List<RR_HRV_avg_Calculated>();
            double expectedA = double.NaN, stressAtBaseLine = double.NaN;
            stress.RR_HRV_avg_CalculatedEvent += (s, e) => averages.Add(e);
            stress.Base_Line_CalculatedEvent += (s, e) =>
            {
                baseLines.Add(e);
                // The fit runs through the averages of the last 300 s before the newest one.
                var window = new List<RR_HRV_avg_Calculated>();
                double sum = averages.Last().rr_avg;
                // The sum starts with the newest average's interval and walks back from the one
                // before it, stopping once the total passes 300000 ms.
                for (int i = averages.Count - 2; i >= 0 && (sum += averages[i].rr_avg) <= 300000; i--)
                    window.Add(averages[i]);
                double mx = window.Average(p => p.rr_avg), my = window.Average(p => p.hrv_avg);
                // Slope = covariance of the interval and HRV averages over the variance of the
                // intervals.
                expectedA = window.Sum(p => (p.rr_avg - mx) * (p.hrv_avg - my)) / window.Sum(p => (p.rr_avg - mx) * (p.rr_avg - mx));
            };
            stress.StressIndexCalculatedEvent += (s, e) =>
            {
                indexes.Add(e);
                // Only the first index after the base line is compared.
                if (baseLines.Count == 1 && indexes.Count == 1)
                {
                    Base_Line_Calculated b = baseLines[0];
                    RR_HRV_avg_Calculated last = averages.Last();
                    // cos(atan a) × (a·x + b − y) is the signed distance of the point from the
                    // line y = a·x + b, scaled here by the interval in seconds.
                    stressAtBaseLine = Math.Cos(Math.Atan(b.a)) * (b.a * last.rr_avg + b.b - last.hrv_avg) * last.rr_avg / 1000;
                }
            };

            // Intervals that swing slowly around the middle, alternating more the longer they are.
            var intervals = new List<int>();
            double t = 0;
            for (int i = 0; i < 1500; i++)
            {
                // For 850 and 150: i = 0 gives 850 + 300 / 10 = 880; i = 1 gives 855.0 − 305.0 /
                // 10 = 824.5, stored as 824.
                double rr = middle + swing * Math.Sin(i / 30.0);
                rr += (i % 2 == 0 ? 1 : -1) * (rr - middle + 2 * swing) / 10;
                t += rr / 1000;
                intervals.Add((int)rr);
                stress.AddRRinterval((int)rr, t);
            }

            Assert.Single(baseLines);
            Base_Line_Calculated line = baseLines[0];
            // The upper limit is 70° in radians.
            Assert.InRange(Math.Atan(line.a), 0, 1.2217304763960306);
            Assert.Equal(expectedA, line.a, 9);
            // The mean is taken over the first full 120 s of beats.
            int full = 0;
            // Stops at the first beat whose running total passes 120000 ms, so full counts the
            // beats that fit inside.
            for (double total = 0; (total += intervals[full]) <= 120000; full++) { }
            double windowSum = 0;
            List<int> first = intervals.Take(full).Reverse().TakeWhile(rr => (windowSum += rr) <= 120000).ToList();
            // The mean may differ by up to 1 ms.
            Assert.InRange(line.mean_rr, first.Average() - 1, first.Average() + 1);
            Assert.True(line.stand_dev_rr > 0 && line.rmssd_rr > 0);
            Assert.Equal(stressAtBaseLine, indexes[0].stress_ind, 9);
            Assert.True(indexes.Count > 100);
        }
    }
}
