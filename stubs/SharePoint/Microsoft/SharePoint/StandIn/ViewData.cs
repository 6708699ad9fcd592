// Stand-in for SharePoint Server 2013: the stored definition of a list view.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A view: its query, fields and paging.</summary>
    [Serializable]
    internal class ViewData
    {
        public Guid Id = Guid.NewGuid();
        public string Title;
        public string Url;
        public string Query = string.Empty;
        public List<string> ViewFields = new List<string>();
        public uint RowLimit = 30;
        public bool Paged = true;
        public bool DefaultView;
        public bool Hidden;
        public int Scope;
        public string Type = "HTML";
        public string AggregationsStatus = string.Empty;
        public string Aggregations = string.Empty;
        public string ContentTypeId = "0x";
        public string Formats = string.Empty;
        public bool DefaultViewForContentType;
        public bool PersonalView;
        public bool ReadOnlyView;
    }
}
