using System;
using System.Collections.Generic;
using Xunit;

namespace Ant_HR_App.Tests
{
    public class StressObjectTests
    {
        [Fact]
        public void AnAcceptedBaseLineFitIsRaisedOnceAndStressIndexesFollow()
        {
            var stress = new StressObject();
            var baseLines = new List<Base_Line_Calculated>();
            var indexes = new List<StressIndexCalculated>();
            RR_HRV_avg_Calculated lastAverage = null;
            double stressAtBaseLine = double.NaN;
            stress.RR_HRV_avg_CalculatedEvent += (s, e) => lastAverage = e;
            stress.Base_Line_CalculatedEvent += (s, e) => baseLines.Add(e);
            stress.StressIndexCalculatedEvent += (s, e) =>
            {
                indexes.Add(e);
                if (baseLines.Count == 1 && indexes.Count == 1)
                {
                    Base_Line_Calculated b = baseLines[0];
                    stressAtBaseLine = Math.Cos(Math.Atan(b.a)) * (b.a * lastAverage.rr_avg + b.b - lastAverage.hrv_avg) * lastAverage.rr_avg / 1000;
                }
            };

            // Intervals that swing slowly between 700 and 1000 ms, alternating more the longer they are.
            double t = 0;
            for (int i = 0; i < 1500; i++)
            {
                double rr = 850 + 150 * Math.Sin(i / 30.0);
                rr += (i % 2 == 0 ? 1 : -1) * (rr - 600) / 10;
                t += rr / 1000;
                stress.AddRRinterval((int)rr, t);
            }

            Assert.Single(baseLines);
            Base_Line_Calculated line = baseLines[0];
            Assert.InRange(Math.Atan(line.a), 0, 1.2217304763960306);
            Assert.InRange(line.mean_rr, 700, 1000);
            Assert.True(line.stand_dev_rr > 0 && line.rmssd_rr > 0);
            Assert.Equal(stressAtBaseLine, indexes[0].stress_ind, 9);
            Assert.True(indexes.Count > 100);
        }
    }
}
