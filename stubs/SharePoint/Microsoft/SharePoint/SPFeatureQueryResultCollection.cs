// Stand-in for SharePoint Server 2013: the features found by a feature query.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public sealed class SPFeatureQueryResultCollection : IEnumerable<SPFeature>
    {
        private readonly List<SPFeature> features;

        internal SPFeatureQueryResultCollection(List<SPFeature> features)
        {
            this.features = features;
        }

        public IEnumerator<SPFeature> GetEnumerator()
        {
            return this.features.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
