// Stand-in for SharePoint Server 2013: what a feature receiver is told about the feature.
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public sealed class SPFeatureReceiverProperties
    {
        internal SPFeatureReceiverProperties(SPFeatureDefinition definition, SPFeature feature)
        {
            this.Definition = definition;
            this.Feature = feature;
        }

        public SPFeatureDefinition Definition { get; private set; }

        /// <summary>The activated feature (null while installing or uninstalling).</summary>
        public SPFeature Feature { get; private set; }
    }
}
