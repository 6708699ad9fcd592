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
            get { return this.web.Data.LocaleId == 0 ? this.web.Language : this.web.Data.LocaleId; }
            set { this.web.SetPending(() => this.web.Data.LocaleId = value); }
        }

        /// <summary>The sort order of text (SharePoint's collation number); written by the web's Update.</summary>
        public short Collation
        {
            get { return this.web.Data.Collation; }
            set { this.web.SetPending(() => this.web.Data.Collation = value); }
        }

        /// <summary>The first day of the week (0 Sunday … 6 Saturday).</summary>
        public uint FirstDayOfWeek
        {
            get { return this.web.Data.FirstDayOfWeek; }
            set { this.web.SetPending(() => this.web.Data.FirstDayOfWeek = value); }
        }

        public short CalendarType
        {
            get { return this.web.Data.CalendarType == 0 ? (short)SPCalendarType.Gregorian : this.web.Data.CalendarType; }
            set { this.web.SetPending(() => this.web.Data.CalendarType = value); }
        }

        public short FirstWeekOfYear
        {
            get { return this.web.Data.FirstWeekOfYear; }
            set { this.web.SetPending(() => this.web.Data.FirstWeekOfYear = value); }
        }

        public bool Time24
        {
            get { return this.web.Data.Time24; }
            set { this.web.SetPending(() => this.web.Data.Time24 = value); }
        }

        /// <summary>The languages installed in the farm: English (the stand-in has no language packs) and the languages webs were made in.</summary>
        public SPLanguageCollection InstalledLanguages
        {
            get
            {
                System.Collections.Generic.List<int> lcids = new System.Collections.Generic.List<int> { 1033 };
                foreach (StandIn.WebData data in this.web.Site.Data.Webs)
                {
                    if (!lcids.Contains((int)data.Language))
                    {
                        lcids.Add((int)data.Language);
                    }
                }

                return new SPLanguageCollection(lcids.ConvertAll(l => new SPLanguage(l)));
            }
        }

        /// <summary>The server's time zone (the web keeps no other).</summary>
        public SPTimeZone TimeZone
        {
            get { return new SPTimeZone(TimeZoneInfo.Local); }
        }
    }
}
