// Stand-in for SharePoint Server 2013: the stored definition of a list view.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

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
        [System.Runtime.Serialization.OptionalField]
        public bool ReadOnlyView;
        [OptionalField]
        public string Aggregations;
        [OptionalField]
        public string AggregationsStatus;
        [OptionalField]
        public string ContentTypeId;
        [OptionalField]
        public bool DefaultViewForContentType;
        [OptionalField]
        public string Formats;
        [OptionalField]
        public bool PersonalView;
    }
}
