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

        public uint Collation
        {
            get { return 25; }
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

        public bool Time24
        {
            get { return !this.web.Locale.DateTimeFormat.ShortTimePattern.Contains("t"); }
        }

        /// <summary>The server's time zone (the web keeps no other).</summary>
        public SPTimeZone TimeZone
        {
            get { return new SPTimeZone(TimeZoneInfo.Local); }
        }
    }
}
