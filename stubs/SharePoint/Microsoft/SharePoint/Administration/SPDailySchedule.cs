// Stand-in for SharePoint Server 2013: a schedule that runs a job every day.
using System;

namespace Microsoft.SharePoint.Administration
{
    [Serializable]
    public sealed class SPDailySchedule : SPSchedule
    {
        public int BeginHour { get; set; }

        public int BeginMinute { get; set; }

        public int BeginSecond { get; set; }

        public int EndHour { get; set; }

        public int EndMinute { get; set; }

        public override DateTime NextOccurrence(DateTime datum)
        {
            // EndHour and EndMinute are ignored here, so the run is always at the begin time of
            // day, unlike SharePoint, which picks a time within the begin-to-end window.
            DateTime start = datum.Date.AddHours(this.BeginHour).AddMinutes(this.BeginMinute).AddSeconds(this.BeginSecond);
            return After(datum, start, t => t.AddDays(1));
        }
    }
}
