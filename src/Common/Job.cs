/*
 * Wraps a callback that receives its own JobAction and a string array, and runs it now, once after
 * a delay, or repeatedly. JobFactory sets typeID and interval, and sets circular for RunEvery;
 * RunNow leaves interval at 0. Execute then either calls the callback at once through ActiveEvent
 * or registers it with FluentScheduler's JobManager on a one-shot or repeating schedule in
 * milliseconds. Every JobAction takes its id from a static counter shared by all instances.
 */
using FluentScheduler;
using System;

namespace MirPlugin.Common
{
    public static class JobFactory
    {
        public static JobAction RunNow(Action<JobAction, string[]> action, int typeID)
        {
            JobAction res = new JobAction(action);
            res.typeID = typeID;
            return res;
        }
        public static JobAction RunOneIn(Action<JobAction, string[]> action, int typeID, int interval)
        {
            JobAction res = new JobAction(action);
            res.typeID = typeID;
            res.interval = interval;
            return res;
        }
        public static JobAction RunEvery(Action<JobAction, string[]> action, int typeID, int interval)
        {
            JobAction res = new JobAction(action);
            res.typeID = typeID;
            res.interval = interval;
            res.circular = true;
            return res;
        }
    }
    public class JobAction
    {
        private static long _index { get; set; } = 0;
        /// <summary>
        /// Each read advances the shared counter, so the first JobAction gets id 1, the second id
        /// 2, and so on.
        /// </summary>
        public static long index { get { long ret = _index + 1; _index = ret; return ret; } }
        public long id { get; set; }
        public JobStutas JobStutas { get; set; } = JobStutas.Execute;
        public int typeID { get; set; }
        public int interval { get; set; }
        public bool circular { get; set; }
        private Action<JobAction, string[]> action { get; set; }
        public JobAction(Action<JobAction, string[]> action)
        {
            id = index;
            typeID = 0;
            interval = 0;
            circular = false;
            this.action = action;
        }
        public void ActiveEvent(string[] args)
        {
            if (action != null)
            {
                // A null args array becomes an empty one, so the callback never receives null.
                action(this, args ?? new string[] { });
            }
        }
        public void Execute(string[] args)
        {
            // A positive interval selects scheduling; zero or a negative value runs the callback
            // synchronously on the calling thread.
            if (interval > 0)
            {
                JobManager.AddJob(() => ActiveEvent(args), (s) =>
                {
                    if (!circular)
                    {
                        this.JobStutas = JobStutas.Cooldown;
                        s.ToRunOnceIn(interval).Milliseconds();
                    }
                    else
                    {
                        this.JobStutas = JobStutas.Interval;
                        s.ToRunEvery(interval).Milliseconds();
                    }
                });
            }
            else
            {
                ActiveEvent(args);
            }
        }
    }
}
