// Stand-in for SharePoint Server 2013: a search query (its text, paging, selected properties and sort).
using System;
using System.Collections.Specialized;
using Microsoft.SharePoint;

namespace Microsoft.Office.Server.Search.Query
{
    public abstract class Query : IDisposable
    {
        protected Query(SPSite site)
        {
            this.Site = site;
            this.RowLimit = 10;
            this.SelectProperties = new StringCollection();
            this.SortList = new SortCollection();
            this.TrimDuplicates = true;
        }

        internal SPSite Site { get; private set; }

        public string QueryText { get; set; }

        public int StartRow { get; set; }

        public int RowLimit { get; set; }

        public bool TrimDuplicates { get; set; }

        public bool EnableStemming { get; set; }

        public bool EnablePhonetic { get; set; }

        public bool EnableQueryRules { get; set; }

        public bool EnableSorting { get; set; }

        public SpellcheckMode EnableSpellcheck { get; set; }

        public KeywordInclusion KeywordInclusion { get; set; }

        /// <summary>Restrictions added to the query text (in the same syntax).</summary>
        public string HiddenConstraints { get; set; }

        public StringCollection SelectProperties { get; private set; }

        public SortCollection SortList { get; private set; }

        public void Dispose()
        {
        }
    }
}
