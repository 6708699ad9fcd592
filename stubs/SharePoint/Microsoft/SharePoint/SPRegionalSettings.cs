// Stand-in for SharePoint Server 2013: the regional settings of a web (locale, time zone).
using System;
using System.Globalization;

namespace Microsoft.SharePoint
{
    public sealed class SPRegionalSettings
    {
        private readonly SPWeb web;

        internal SPRegionalSettings(SPWeb web)
        {
            this.web = web;
        }

        public uint LocaleId
        {
            get { return this.web.Language; }
        }

        public short Collation
        {
            get { return this.web.Data.Collation; }
            set { StandIn.FarmStore.Write(f => this.web.Data.Collation = value); }
        }

        /// <summary>0 = Sunday … 6 = Saturday.</summary>
        public uint FirstDayOfWeek
        {
            get { return this.web.Data.FirstDayOfWeek; }
            set { StandIn.FarmStore.Write(f => this.web.Data.FirstDayOfWeek = value); }
        }

        public string DecimalSeparator
        {
            get { return this.web.Locale.NumberFormat.NumberDecimalSeparator; }
        }

        public string DateSeparator
        {
            get { return this.web.Locale.DateTimeFormat.DateSeparator; }
        }

        public short CalendarType
        {
            get { return (short)SPCalendarType.Gregorian; }
        }

        /// <summary>24-hour clock: as set, else as the web's locale writes times.</summary>
        public bool Time24
        {
            get { return this.web.Data.Time24 != 0 ? this.web.Data.Time24 > 0 : !this.web.Locale.DateTimeFormat.ShortTimePattern.Contains("t"); }
            set { StandIn.FarmStore.Write(f => this.web.Data.Time24 = value ? 1 : -1); }
        }

        /// <summary>The server's time zone (the web keeps no other).</summary>
        public SPTimeZone TimeZone
        {
            get { return new SPTimeZone(TimeZoneInfo.Local); }
        }
    }
}
