// Stand-in for SharePoint Server 2013: a schedule that runs a job once.
using System;

namespace Microsoft.SharePoint.Administration
{
    [Serializable]
    public sealed class SPOneTimeSchedule : SPSchedule
    {
        public SPOneTimeSchedule()
        {
        }

        public SPOneTimeSchedule(DateTime time)
        {
            this.Time = time;
        }

        public DateTime Time { get; set; }

        public override DateTime NextOccurrence(DateTime datum)
        {
            return this.Time > datum ? this.Time : DateTime.MaxValue;
        }

        public override string ToString()
        {
            return "once at " + this.Time.ToString("s");
        }
    }
}
