/*
 * Turns a stream of beat-to-beat intervals in milliseconds into a stress index. Each call to
 * AddRRinterval writes the interval into rings that span the last time_window seconds and low-pass
 * filters both the interval and its change from the previous beat. Once that span is first
 * exceeded, it averages both filtered rings into a second set of rings on every beat. Those
 * averages feed a least squares line of variability against interval over base_line_window
 * seconds, or a line given through set_base_line. Each later beat's signed distance from that
 * line, weighted by beat length, is summed and raised as an event.
 */
using System;

namespace Ant_HR_App
{
    class StressObject
    {
        public event EventHandler<StressIndexCalculated> StressIndexCalculatedEvent;
        public event EventHandler<RR_HRV_avg_Calculated> RR_HRV_avg_CalculatedEvent;
        public event EventHandler<Base_Line_Calculated> Base_Line_CalculatedEvent;

        /// <summary>
        /// Gains of the interval and variability low-pass filters; each filter step is also scaled
        /// by the beat length in seconds.
        /// </summary>
        private double t_const, t_const1;
        private int array_size, time_window, stress_array_size, base_line_window;
        /// <summary>
        /// top is the next free slot of the interval rings, rear the oldest kept slot, and previous
        /// the last written slot, which is -1 until the first beat.
        /// </summary>
        private int top, rear, previous, previous_stress;
        private int top_stress, rear_stress, top_avg, rear_avg, rear_avg_base_line;
        private double[] rr_filtered_window, rr_window, hrv_raw_window, hrv_filtered_window, stress_history, stress_history_filt, time_stress_history, rr_avg, hrv_avg;
        private double time_in_buffer, time_in_base_line_buffer;
        private double global_time;
        
        /// <summary>
        /// full turns true the first time the interval rings hold more than time_window seconds and
        /// then stays true; first_2_min lets the window statistics be taken only once.
        /// </summary>
        private bool full, first_2_min;
        /// <summary>
        /// base_line is 0 while no line is accepted, 1 on a beat where the average ring has passed
        /// base_line_window and a fit is due, and above 1 once a fit is accepted.
        /// </summary>
        private int base_line;
        /// <summary>
        /// a and b are the slope and intercept of variability average against interval average;
        /// mean_rr, stand_dev_rr and rmssd_rr come from the raw intervals of the first full window.
        /// </summary>
        private double a, b, mean_rr, stand_dev_rr, rmssd_rr;
        private bool base_line_loaded;

        // The default sizes hold the 120 s window and the 300 s base line of beats up to 255 bpm, the
        // most a strap reports; a ring that fills before its time is up overwrites what it still needs.
        public StressObject(int array_size_arg = 600, int stress_array_size_arg = 1500, double t_const_arg = 0.1, double t_const1_arg = 0.1, int time_window_arg = 120, int base_line_window_arg = 300)
        {
            array_size = array_size_arg;
            stress_array_size = stress_array_size_arg;

            t_const = t_const_arg;
            t_const1 = t_const1_arg;
            time_window = time_window_arg;
            base_line_window = base_line_window_arg;

            rr_filtered_window = new double[array_size];
            rr_window = new double[array_size];
            hrv_raw_window = new double[array_size];
            hrv_filtered_window = new double[array_size];

            stress_history = new double[stress_array_size_arg];
            stress_history_filt = new double[stress_array_size_arg];
            time_stress_history = new double[stress_array_size_arg];
            rr_avg = new double[stress_array_size_arg];
            hrv_avg = new double[stress_array_size_arg];
            previous = -1;
            first_2_min = true;
        }

        /// <summary>
        /// RR_input is in milliseconds, and its seconds are added to both time counters; t_input is
        /// used only to stamp stress values. Exceptions raised inside are caught and dropped.
        /// </summary>
        public void AddRRinterval(int RR_input, double t_input)
        {
            try
            {
                rr_window[top] = RR_input;
                time_in_buffer += (((double)RR_input) / 1000);
                global_time += (((double)RR_input) / 1000);
                // Drop the oldest intervals until the kept span is at most time_window seconds; a
                // new 0.8 s beat on a full 120 s span removes old beats until the sum is back to
                // 120 or less.
                while (time_in_buffer > time_window)
                {
                    time_in_buffer -= (rr_window[rear] / 1000);
                    rear = (rear + 1) % array_size;
                    if (!full)
                    {
                        full = true;
                    }
                }
                if (previous > -1)
                {
                    // A first-order low-pass whose step grows with beat length: a previous value
                    // of 800, a new interval of 1000 and a t_const of 0.1 give 800 + 0.1 × 200 ×
                    // 1.0 = 820.
                    rr_filtered_window[top] = rr_filtered_window[previous] + t_const * (rr_window[top] - rr_filtered_window[previous]) * (rr_window[top]/1000);
                    // Raw variability is the absolute change from the previous interval, so 1000
                    // after 800 gives 200; it is then filtered the same way with t_const1.
                    hrv_raw_window[top] = Math.Abs(rr_window[top] - rr_window[previous]);
                    hrv_filtered_window[top] = hrv_filtered_window[previous] + t_const1 * (hrv_raw_window[top] - hrv_filtered_window[previous]) * (rr_window[top]/1000);
                }
                else
                {
                    // The first beat seeds the filtered interval with itself, so the filter has a
                    // starting value.
                    rr_filtered_window[top] = RR_input;
                    hrv_raw_window[top] = 0;
                    hrv_raw_window[top] = 0;
                }
                if (full)
                {
                    // Averages run from rear up to but not including top, so the value just
                    // written enters on the next beat.
                    rr_avg[top_avg] = average_on_window(ref rr_filtered_window, top, rear,array_size);
                    hrv_avg[top_avg] = average_on_window(ref hrv_filtered_window, top, rear, array_size);
                    // The base line span is counted in seconds of averaged intervals, not of raw
                    // ones.
                    time_in_base_line_buffer += (rr_avg[top_avg] / 1000);
                    
                    if (first_2_min)
                    {
                        // These are taken once, on the first full window, and are later passed out
                        // with the accepted line.
                        mean_rr = average_on_window(ref rr_window, top, rear, array_size);
                        stand_dev_rr = standard_dev_on_window(ref rr_window, top, rear, array_size, mean_rr);
                        rmssd_rr = rmssd_on_window(ref rr_window, top, rear, array_size);
                        first_2_min = false;
                    }

                    try
                    {
                        if (RR_HRV_avg_CalculatedEvent != null)
                        {
                            RR_HRV_avg_CalculatedEvent(this, new RR_HRV_avg_Calculated(rr_avg[top_avg],hrv_avg[top_avg]));
                        }
                    }
                    catch (Exception e) { }

                    if (!base_line_loaded)
                    {
                        // Trim the oldest averages to keep base_line_window seconds. While no line
                        // is accepted, this happens on every beat after the span is first passed,
                        // so base_line steps back to 1 and the fit is retried on each beat.
                        if (time_in_base_line_buffer > base_line_window)
                        {
                            while (time_in_base_line_buffer > base_line_window)
                            {
                                time_in_base_line_buffer -= (rr_avg[rear_avg_base_line] / 1000);
                                rear_avg_base_line = (rear_avg_base_line + 1) % stress_array_size;
                            }

                            base_line++;
                        }

                        if (base_line == 1)
                        {
                            // A least squares line of variability average (y) against interval
                            // average (x), over the averages kept in the base line span.
                            polyfit(ref a, ref b, ref rr_avg, ref hrv_avg, top_avg, rear_avg_base_line, stress_array_size);
                            // A fit whose slope angle is negative or above the fixed limit is
                            // rejected, and base_line drops to 0 so that a later beat can fit
                            // again.
                            if (Math.Atan(a) > 1.2217304763960306 || Math.Atan(a) < 0)
                            {
                                base_line = 0;
                            }
                            else
                            {
                                // cos(atan(a)) equals 1 / sqrt(1 + a²), so this is the signed
                                // distance from the point to the line, positive when variability
                                // lies below it, times the beat length in seconds. With a = 0.1, b
                                // = 0, an interval of 800 and a variability of 50: 0.995 × (80 −
                                // 50) × 0.8 ≈ 23.9.
                                stress_history[top_stress] = Math.Cos(Math.Atan(a)) * (a * rr_avg[top_avg] + b - hrv_avg[top_avg]) * (rr_avg[top_avg] / 1000);
                                stress_history_filt[top_stress] = Math.Cos(Math.Atan(a)) * (a * rr_avg[top_avg] + b - hrv_avg[top_avg]) * (rr_avg[top_avg] / 1000);

                                time_stress_history[top_stress] = t_input - 60;
                                previous_stress = top_stress;
                                top_stress = (top_stress + 1) % stress_array_size;
                                // Raising base_line above 1 sends later beats to the summing
                                // branch.
                                base_line++;

                                try
                                {
                                    if (Base_Line_CalculatedEvent != null)
                                    {
                                        Base_Line_CalculatedEvent(this, new Base_Line_Calculated(a, b, mean_rr, stand_dev_rr, rmssd_rr));
                                    }
                                }
                                catch (Exception e) { }
                            }
                        }
                        else if (base_line > 1)
                        {

                            // stress_history adds this beat's term onto the previous total, while
                            // stress_history_filt keeps only this beat's term.
                            stress_history[top_stress] = stress_history[previous_stress] + Math.Cos(Math.Atan(a)) * (a * rr_avg[top_avg] + b - hrv_avg[top_avg]) * (rr_avg[top_avg] / 1000);
                            stress_history_filt[top_stress] = Math.Cos(Math.Atan(a)) * (a * rr_avg[top_avg] + b - hrv_avg[top_avg]) * (rr_avg[top_avg] / 1000);

                            time_stress_history[top_stress] = t_input - 60;
                            previous_stress = top_stress;
                            top_stress = (top_stress + 1) % stress_array_size;

                            if (top_stress == rear_stress)
                            {
                                rear_stress = top_stress + 1;
                            }
                        }

                        // Nothing is raised after a rejected fit, because base_line is then 0.
                        if (base_line > 0)
                        {
                            try
                            {
                                if (StressIndexCalculatedEvent != null)
                                {
                                    StressIndexCalculatedEvent(this, new StressIndexCalculated(stress_history[previous_stress],
                                        time_stress_history[previous_stress], stress_history_filt[previous_stress]));
                                }
                            }
                            catch (Exception e) { }
                        }
                    }
                    else
                    {

                        // With a line given through set_base_line there is no fit step; the first
                        // full beat adds onto stress_history[0], which is still 0 unless an
                        // earlier fit wrote there.
                        stress_history[top_stress] = stress_history[previous_stress] + Math.Cos(Math.Atan(a)) * (a * rr_avg[top_avg] + b - hrv_avg[top_avg]) * (rr_avg[top_avg] / 1000);
                        stress_history_filt[top_stress] = Math.Cos(Math.Atan(a)) * (a * rr_avg[top_avg] + b - hrv_avg[top_avg]) * (rr_avg[top_avg] / 1000);

                        time_stress_history[top_stress] = t_input - 60;
                        previous_stress = top_stress;
                        top_stress = (top_stress + 1) % stress_array_size;

                        if (top_stress == rear_stress)
                        {
                            rear_stress = top_stress + 1;
                        }

                        try
                        {
                            if (StressIndexCalculatedEvent != null)
                            {
                                StressIndexCalculatedEvent(this, new StressIndexCalculated(stress_history[previous_stress], 
                                    time_stress_history[previous_stress], stress_history_filt[previous_stress]));
                            }
                            
                        }
                        catch (Exception e) { }
                    }
                    // top_avg advances only on full beats, so the average rings hold one entry per
                    // beat from the time the window first filled.
                    top_avg = (top_avg + 1) % stress_array_size;

                    if (top_avg == rear_avg)
                    {
                        rear_avg = top_avg + 1;
                    }
                }

                // previous keeps the slot just written, so the next beat can filter against it.
                previous = top;
                top = (top + 1) % array_size;
            }
            catch (Exception dbg)
            {

            }
        }

        /// <summary>
        /// Mean of the ring slots from rear_arg up to but not including top_arg. The length counts
        /// wrap-around, so size 600, rear 590 and top 10 give 20. Equal indices count as a full
        /// ring but add nothing, which gives 0.
        /// </summary>
        private double average_on_window(ref double[] input_buf, int top_arg, int rear_arg, int size)
        {
            double sum=0;
            int length=0;

            if(top_arg > rear_arg)
            {
                length = top_arg - rear_arg;
            }
            else
            {
                length = top_arg+size - rear_arg;
            }

            while (top_arg != rear_arg)
            {
                sum += input_buf[rear_arg];
                rear_arg = (rear_arg + 1) % size;
            }

            return sum / length;
        }

        /// <summary>
        /// Population standard deviation around the given mean over the same slot range, dividing
        /// by the count rather than count − 1; 800 and 1000 with a mean of 900 give 100.
        /// </summary>
        private double standard_dev_on_window(ref double[] input_buf, int top_arg, int rear_arg, int size, double mean)
        {
            double sum = 0;
            int length = 0;

            if (top_arg > rear_arg)
            {
                length = top_arg - rear_arg;
            }
            else
            {
                length = top_arg + size - rear_arg;
            }

            while (top_arg != rear_arg)
            {
                sum += (input_buf[rear_arg]-mean)*(input_buf[rear_arg]-mean);
                rear_arg = (rear_arg + 1) % size;
            }

            return Math.Sqrt(sum / length);
        }

        /// <summary>
        /// Root mean square of successive differences: neighbouring slots are differenced, and the
        /// sum of squares is divided by count − 1, the number of pairs. 800, 900 and 1000 give
        /// sqrt(20000 / 2) = 100.
        /// </summary>
        private double rmssd_on_window(ref double[] input_buf, int top_arg, int rear_arg, int size)
        {
            double sum = 0;
            int length = 0;

            if (top_arg > rear_arg)
            {
                length = top_arg - rear_arg;
            }
            else
            {
                length = top_arg + size - rear_arg;
            }

            // The loop stops one slot early, so the last pair ends at the slot before top_arg.
            while (top_arg != (rear_arg+1)%size)
            {
                sum += (input_buf[rear_arg] - input_buf[(rear_arg+1)%size]) * (input_buf[rear_arg] - input_buf[(rear_arg + 1) % size]);
                rear_arg = (rear_arg + 1) % size;
            }

            return Math.Sqrt(sum / (length-1));
        }

        /// <summary>
        /// Fits an ordinary least squares line y = a x + b over the slot range and writes the
        /// result back through a and b. Points (1, 2) and (2, 4) give a = (10 − 9) / (5 − 4.5) = 2
        /// and b = (6 − 2 × 3) / 2 = 0.
        /// </summary>
        private void polyfit(ref double a, ref double b, ref double[] input_x, ref double[] input_y, int top_arg, int rear_arg, int size)
        {
            double sum_x = 0;
            double sum_x_sqr = 0;
            double sum_xy = 0;
            double sum_y = 0;
            int length=0;

            if (top_arg > rear_arg)
            {
                length = top_arg - rear_arg;
            }
            else
            {
                length = top_arg + size - rear_arg;
            }

            while (top_arg != rear_arg)
            {
                sum_x +=  input_x[rear_arg];
                sum_x_sqr += input_x[rear_arg] * input_x[rear_arg];
                sum_xy += input_x[rear_arg] * input_y[rear_arg];
                sum_y += input_y[rear_arg];
                rear_arg = (rear_arg + 1) % size;
            }

            // When all x values are equal the denominator is 0, and a is not a finite number.
            a = (sum_xy - (sum_y * sum_x / length)) / (sum_x_sqr - sum_x * sum_x / length);
            b = (sum_y - a * sum_x) / (length);
        }

        /// <summary>
        /// Supplies a line from outside. Afterwards every full-window beat skips trimming and
        /// fitting and goes straight to summing, and no base line event is raised.
        /// </summary>
        public void set_base_line(double a_arg, double b_arg)
        {
            a = a_arg;
            b = b_arg;
            base_line_loaded = true;
        }
    }

    /// <summary>
    /// stress_ind is the running sum, stress_filt is the last beat's term alone, and time is the
    /// stamp for that beat.
    /// </summary>
    public class StressIndexCalculated : EventArgs
    {
        public double stress_ind;
        public double stress_filt;
        public double time;

        public StressIndexCalculated(double stress_ind_arg,double time_arg, double stress_filt_arg)
        {
            stress_ind = stress_ind_arg;
            time = time_arg;
            stress_filt = stress_filt_arg;
        }
    }

    /// <summary>
    /// Averages of the filtered interval and variability over the current window, raised on every
    /// beat once the window has filled.
    /// </summary>
    public class RR_HRV_avg_Calculated : EventArgs
    {
        public double rr_avg;
        public double hrv_avg;

        public RR_HRV_avg_Calculated(double rr_avg_arg, double hrv_avg_arg)
        {
            rr_avg = rr_avg_arg;
            hrv_avg = hrv_avg_arg;
        }
    }

    /// <summary>
    /// The accepted line together with the statistics of the raw intervals from the first full
    /// window.
    /// </summary>
    public class Base_Line_Calculated : EventArgs
    {
        public double a;
        public double b;
        public double mean_rr;
        public double stand_dev_rr;
        public double rmssd_rr;

        public Base_Line_Calculated(double a_arg, double b_arg, double mean_rr_arg, double stand_dev_rr_arg, double rmssd_rr_arg)
        {
            a = a_arg;
            b = b_arg;
            mean_rr = mean_rr_arg;
            stand_dev_rr = stand_dev_rr_arg;
            rmssd_rr = rmssd_rr_arg;
        }
    }

}
