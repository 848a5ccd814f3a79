/*
 * Event argument types that hand heart beat, step, cadence, missed beat and debug values from the
 * code that raises an event to its subscribers. Each class only copies its constructor arguments
 * into public fields, with no checks or conversion, so a handler reads exactly what the raiser
 * passed.
 */
using System;

namespace Ant_HR_App
{
    public class RR_Interval_Detected : EventArgs
    {
        public double time;
        public double RR_interval;
        /// <summary>
        /// PC_time is a double here, while the step, cadence and first-interval types carry a
        /// DateTime, so handlers cannot read the two alike.
        /// </summary>
        public double PC_time;
        public int HR;

        public RR_Interval_Detected(double time_arg, double RR_interval_arg, double PC_time_arg, int HR_arg)
        {
            time = time_arg;
            RR_interval = RR_interval_arg;
            PC_time = PC_time_arg;
            HR = HR_arg;
        }
    }

    public class Steps_Detected : EventArgs
    {
        public double time;
        public int currentSteps;
        public int totalSteps;
        public DateTime PC_time;

        public Steps_Detected(double time_arg, int currentSteps_arg,int totalSteps_arg, DateTime PC_time_arg)
        {
            time = time_arg;
            currentSteps = currentSteps_arg;
            totalSteps = totalSteps_arg;
            PC_time = PC_time_arg;
        }
    }

    public class Steps_Agregated : EventArgs
    {
        public double time;
        public int currentSteps;

        public Steps_Agregated(double time_arg, int currentSteps_arg)
        {
            time = time_arg;
            currentSteps = currentSteps_arg;
        }
    }

    public class Cadence_Detected : EventArgs
    {
        public int currentCadence;
        public DateTime PC_time;

        public Cadence_Detected(int currentCadence_arg, DateTime PC_time_arg)
        {
            currentCadence = currentCadence_arg;
            PC_time = PC_time_arg;
        }
    }

    public class First_RR_Interval_Detected : EventArgs
    {
        public double time;
        public DateTime PC_time;

        public First_RR_Interval_Detected(double time_arg, DateTime PC_time_arg)
        {
            time = time_arg;
            PC_time = PC_time_arg;
        }
    }

    public class Missed_RR_Interval : EventArgs
    {
        /// <summary>
        /// The count and the two sequence numbers are stored as given; nothing here checks that
        /// they agree with one another.
        /// </summary>
        public int total_missed;
        public int old_seq_num;
        public int new_seq_num;
        public Missed_RR_Interval(int total_missed_arg, int old_seq_num_arg, int new_seq_num_arg)
        {
            total_missed = total_missed_arg;
            old_seq_num = old_seq_num_arg;
            new_seq_num = new_seq_num_arg;
        }
    }

    public class Debug : EventArgs
    {
        public String dbg;

        public Debug(String dbg_arg)
        {
            dbg = dbg_arg;
        }
    }
}
