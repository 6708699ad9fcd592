// Stand-in for SharePoint Server 2013: a time zone of regional settings.
using System;

namespace Microsoft.SharePoint
{
    public sealed class SPTimeZone
    {
        private readonly TimeZoneInfo zone;

        internal SPTimeZone(TimeZoneInfo zone)
        {
            this.zone = zone;
        }

        public string Description
        {
            get { return this.zone.DisplayName; }
        }

        public DateTime UTCToLocalTime(DateTime date)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(date, DateTimeKind.Utc), this.zone);
        }

        public DateTime LocalTimeToUTC(DateTime date)
        {
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(date, DateTimeKind.Unspecified), this.zone);
        }
    }
}
