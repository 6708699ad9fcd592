// Stand-in for SharePoint Server 2013: the views of a list.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPViewCollection : IEnumerable
    {
        private readonly SPList list;

        internal SPViewCollection(SPList list)
        {
            this.list = list;
        }

        public enum SPViewType
        {
            Html = 1,
            Grid = 2048,
            Calendar = 524288,
            Recurrence = 8193,
            Chart = 131072,
            Gantt = 67108864
        }

        public SPList List
        {
            get { return this.list; }
        }

        public int Count
        {
            get { return this.list.Data.Views.Count; }
        }

        public SPView this[int index]
        {
            get { return new SPView(this.list, this.list.Data.Views[index].Id); }
        }

        public SPView this[Guid guid]
        {
            get
            {
                if (!this.list.Data.Views.Any(v => v.Id == guid))
                {
                    throw new ArgumentException("The view " + guid + " does not exist.");
                }

                return new SPView(this.list, guid);
            }
        }

        public SPView this[string strDisplayName]
        {
            get
            {
                ViewData view = this.list.Data.Views.Find(v => string.Equals(v.Title, strDisplayName, StringComparison.OrdinalIgnoreCase));
                if (view == null)
                {
                    throw new ArgumentException("The view " + strDisplayName + " does not exist.");
                }

                return new SPView(this.list, view.Id);
            }
        }

        /// <summary>Adds a view with the fields and query (a page "&lt;name&gt;.aspx" beside the list's other views).</summary>
        public SPView Add(string strViewName, StringCollection strCollViewFields, string strQuery, uint iRowLimit, bool bPaged, bool bMakeViewDefault)
        {
            ViewData view = new ViewData
            {
                Title = strViewName,
                Query = strQuery ?? string.Empty,
                RowLimit = iRowLimit,
                Paged = bPaged,
                DefaultView = bMakeViewDefault,
                ViewFields = strCollViewFields == null ? new System.Collections.Generic.List<string>() : strCollViewFields.Cast<string>().ToList(),
            };
            FarmStore.Write(f =>
            {
                ListData data = this.list.Data;
                string folder = data.BaseType == (int)SPBaseType.DocumentLibrary ? data.RootFolder.Url + "/Forms" : data.RootFolder.Url;
                view.Url = folder + "/" + Fields.EncodeName(strViewName).Replace("_x0020_", string.Empty) + ".aspx";
                if (bMakeViewDefault)
                {
                    data.Views.ForEach(v => v.DefaultView = false);
                }

                data.Views.Add(view);
            });
            return new SPView(this.list, view.Id);
        }

        /// <summary>Adds a view of the type (as SharePoint names it in the view's Type: HTML, GRID, CALENDAR, RECURRENCE, CHART, GANTT).</summary>
        public SPView Add(string strViewName, StringCollection strCollViewFields, string strQuery, uint iRowLimit, bool bPaged, bool bMakeViewDefault, SPViewType type, bool bPersonalView)
        {
            SPView view = this.Add(strViewName, strCollViewFields, strQuery, iRowLimit, bPaged, bMakeViewDefault);
            FarmStore.Write(f =>
            {
                view.Data.Type = type == SPViewType.Grid ? "GRID" : type.ToString().ToUpperInvariant();
                view.Data.PersonalView = bPersonalView;
            });
            return view;
        }

        public void Delete(Guid viewId)
        {
            FarmStore.Write(f => this.list.Data.Views.RemoveAll(v => v.Id == viewId));
        }

        public IEnumerator GetEnumerator()
        {
            return this.list.Data.Views.Select(v => new SPView(this.list, v.Id)).ToList().GetEnumerator();
        }
    }
}
