// Stand-in for SharePoint Server 2013: the fields a view shows.
using System.Collections;

namespace Microsoft.SharePoint
{
    public class SPViewFieldCollection : IEnumerable
    {
        private readonly SPView view;

        internal SPViewFieldCollection(SPView view)
        {
            this.view = view;
        }

        public int Count
        {
            get { return this.view.Data.ViewFields.Count; }
        }

        public string this[int index]
        {
            get { return this.view.Data.ViewFields[index]; }
        }

        /// <summary>
        /// Stored at once, unlike SharePoint, which waits for SPView.Update.
        /// </summary>
        public void Add(string strField)
        {
            this.view.Data.ViewFields.Add(strField);
        }

        public void Add(SPField field)
        {
            this.Add(field.InternalName);
        }

        public void Delete(string strField)
        {
            this.view.Data.ViewFields.Remove(strField);
        }

        public void DeleteAll()
        {
            this.view.Data.ViewFields.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return this.view.Data.ViewFields.GetEnumerator();
        }
    }
}
