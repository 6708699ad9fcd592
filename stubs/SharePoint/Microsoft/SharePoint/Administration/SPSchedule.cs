// Stand-in for SharePoint Server 2013: when a timer job runs.
using System;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>A job's schedule; NextOccurrence gives the first time after a datum (local time) at which the job runs.</summary>
    [Serializable]
    public abstract class SPSchedule
    {
        public abstract DateTime NextOccurrence(DateTime datum);

        /// <summary>The first time after datum of the series start, start + step, start + 2 step …</summary>
        internal static DateTime After(DateTime datum, DateTime start, Func<DateTime, DateTime> step)
        {
            DateTime next = start;
            while (next <= datum)
            {
                next = step(next);
            }

            return next;
        }
    }
}
