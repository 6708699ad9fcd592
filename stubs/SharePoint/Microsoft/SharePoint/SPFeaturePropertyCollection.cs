// Stand-in for SharePoint Server 2013: the properties of a feature (from Feature.xml).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPFeaturePropertyCollection : IEnumerable<SPFeatureProperty>
    {
        private readonly Dictionary<string, string> values;

        internal SPFeaturePropertyCollection(Dictionary<string, string> values)
        {
            this.values = values;
        }

        public int Count
        {
            get { return this.values.Count; }
        }

        public SPFeatureProperty this[string name]
        {
            get
            {
                string value;
                return this.values.TryGetValue(name, out value) ? new SPFeatureProperty(name, value) : null;
            }
        }

        public IEnumerator<SPFeatureProperty> GetEnumerator()
        {
            return this.values.Select(p => new SPFeatureProperty(p.Key, p.Value)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
