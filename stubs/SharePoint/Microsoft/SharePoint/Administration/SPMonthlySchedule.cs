// Stand-in for SharePoint Server 2013: a schedule that runs a job every month.
using System;

namespace Microsoft.SharePoint.Administration
{
    [Serializable]
    public sealed class SPMonthlySchedule : SPSchedule
    {
        public int BeginDay { get; set; }

        public int BeginHour { get; set; }

        public int BeginMinute { get; set; }

        public int BeginSecond { get; set; }

        public int EndDay { get; set; }

        public int EndHour { get; set; }

        /// <summary>
        /// Runs at the Begin time and ignores EndDay and EndHour; SharePoint runs the job within
        /// the window they end.
        /// </summary>
        public override DateTime NextOccurrence(DateTime datum)
        {
            DateTime month = new DateTime(datum.Year, datum.Month, 1, 0, 0, 0, datum.Kind);
            Func<DateTime, DateTime> at = m => m.AddDays(Math.Min(Math.Max(this.BeginDay, 1), DateTime.DaysInMonth(m.Year, m.Month)) - 1).AddHours(this.BeginHour).AddMinutes(this.BeginMinute).AddSeconds(this.BeginSecond);
            DateTime next = at(month);
            while (next <= datum)
            {
                month = month.AddMonths(1);
                next = at(month);
            }

            return next;
        }
    }
}
