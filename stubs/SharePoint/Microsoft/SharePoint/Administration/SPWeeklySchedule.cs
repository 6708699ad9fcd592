// Stand-in for SharePoint Server 2013: a schedule that runs a job every week.
using System;

namespace Microsoft.SharePoint.Administration
{
    [Serializable]
    public sealed class SPWeeklySchedule : SPSchedule
    {
        public DayOfWeek BeginDayOfWeek { get; set; }

        public int BeginHour { get; set; }

        public int BeginMinute { get; set; }

        public int BeginSecond { get; set; }

        public override DateTime NextOccurrence(DateTime datum)
        {
            // Only the begin time; SharePoint runs it within a begin–end window.
            DateTime start = datum.Date.AddDays(-(int)datum.DayOfWeek + (int)this.BeginDayOfWeek).AddHours(this.BeginHour).AddMinutes(this.BeginMinute).AddSeconds(this.BeginSecond);
            return After(datum, start, t => t.AddDays(7));
        }
    }
}
