// Stand-in for SharePoint Server 2013: a view of a list (its query, fields and paging).
using System;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPView
    {
        private readonly SPList list;
        private readonly Guid id;

        internal SPView(SPList list, Guid id)
        {
            this.list = list;
            this.id = id;
        }

        internal ViewData Data
        {
            get
            {
                ViewData view = this.list.Data.Views.Find(v => v.Id == this.id);
                if (view == null)
                {
                    throw new ArgumentException("The view " + this.id + " does not exist.");
                }

                return view;
            }
        }

        public Guid ID
        {
            get { return this.id; }
        }

        /// <summary>
        /// The setters here change the stored view at once, before Update is called. In SharePoint
        /// a view's changes take effect only on Update.
        /// </summary>
        public string Title
        {
            get { return this.Data.Title; }
            set { this.Data.Title = value; }
        }

        /// <summary>The view page's URL relative to the web.</summary>
        public string Url
        {
            get { return this.Data.Url; }
        }

        public string ServerRelativeUrl
        {
            get { return Urls.Combine(this.list.ParentWeb.ServerRelativeUrl, this.Data.Url); }
        }

        public string Query
        {
            get { return this.Data.Query; }
            set { this.Data.Query = value ?? string.Empty; }
        }

        public uint RowLimit
        {
            get { return this.Data.RowLimit; }
            set { this.Data.RowLimit = value; }
        }

        public bool Paged
        {
            get { return this.Data.Paged; }
            set { this.Data.Paged = value; }
        }

        public bool DefaultView
        {
            get { return this.Data.DefaultView; }
            set { this.Data.DefaultView = value; }
        }

        public bool Hidden
        {
            get { return this.Data.Hidden; }
            set { this.Data.Hidden = value; }
        }

        public SPViewScope Scope
        {
            get { return (SPViewScope)this.Data.Scope; }
            set { this.Data.Scope = (int)value; }
        }

        public string Aggregations
        {
            get { return this.Data.Aggregations; }
            set { this.Data.Aggregations = value; }
        }

        public string AggregationsStatus
        {
            get { return this.Data.AggregationsStatus; }
            set { this.Data.AggregationsStatus = value; }
        }

        public SPContentTypeId ContentTypeId
        {
            get { return new SPContentTypeId(this.Data.ContentTypeId ?? "0x"); }
            set { this.Data.ContentTypeId = value.ToString(); }
        }

        public bool DefaultViewForContentType
        {
            get { return this.Data.DefaultViewForContentType; }
            set { this.Data.DefaultViewForContentType = value; }
        }

        public string Formats
        {
            get { return this.Data.Formats; }
            set { this.Data.Formats = value; }
        }

        public bool PersonalView
        {
            get { return this.Data.PersonalView; }
        }

        public string Type
        {
            get { return this.Data.Type; }
        }

        public bool ReadOnlyView
        {
            get { return this.Data.ReadOnlyView; }
        }

        public SPViewFieldCollection ViewFields
        {
            get { return new SPViewFieldCollection(this); }
        }

        internal string ViewFieldsXml
        {
            get { return string.Concat(this.Data.ViewFields.Select(f => "<FieldRef Name=\"" + f + "\" />")); }
        }

        /// <summary>Writes the changed view (a view made the default view is the only one).</summary>
        public void Update()
        {
            ViewData changed = FarmStore.Copy(this.Data);
            FarmStore.Write(f =>
            {
                var views = this.list.Data.Views;
                int index = views.FindIndex(v => v.Id == this.id);
                views[index] = changed;
                if (changed.DefaultView)
                {
                    views.Where(v => v.Id != this.id).ToList().ForEach(v => v.DefaultView = false);
                }
            });
        }

        public override string ToString()
        {
            return this.Title;
        }
    }
}
