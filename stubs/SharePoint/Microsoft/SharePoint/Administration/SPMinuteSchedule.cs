// Stand-in for SharePoint Server 2013: a schedule that runs a job every few minutes.
using System;

namespace Microsoft.SharePoint.Administration
{
    [Serializable]
    public sealed class SPMinuteSchedule : SPSchedule
    {
        public int BeginSecond { get; set; }

        public int Interval { get; set; }

        public override DateTime NextOccurrence(DateTime datum)
        {
            int interval = Math.Max(1, this.Interval);
            DateTime start = new DateTime(datum.Year, datum.Month, datum.Day, datum.Hour, 0, 0, datum.Kind).AddSeconds(this.BeginSecond);
            return After(datum, start, t => t.AddMinutes(interval));
        }
    }
}
