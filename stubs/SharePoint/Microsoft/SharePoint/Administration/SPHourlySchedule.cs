// Stand-in for SharePoint Server 2013: a schedule that runs a job every hour.
using System;

namespace Microsoft.SharePoint.Administration
{
    [Serializable]
    public sealed class SPHourlySchedule : SPSchedule
    {
        public int BeginMinute { get; set; }

        public int EndMinute { get; set; }

        public override DateTime NextOccurrence(DateTime datum)
        {
            DateTime start = new DateTime(datum.Year, datum.Month, datum.Day, datum.Hour, 0, 0, datum.Kind).AddMinutes(this.BeginMinute);
            return After(datum, start, t => t.AddHours(1));
        }
    }
}
