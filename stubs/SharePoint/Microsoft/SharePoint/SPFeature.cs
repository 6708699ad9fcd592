// Stand-in for SharePoint Server 2013: a feature activated on a farm, web application, site collection or web.
using System;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public sealed class SPFeature
    {
        internal SPFeature(Guid definitionId, object parent)
        {
            this.DefinitionId = definitionId;
            this.Parent = parent;
        }

        public Guid DefinitionId { get; private set; }

        public SPFeatureDefinition Definition
        {
            get { return SPFarm.Local.FeatureDefinitions[this.DefinitionId]; }
        }

        /// <summary>What the feature is activated on: an SPWebService (farm), SPWebApplication, SPSite or SPWeb.</summary>
        public object Parent { get; private set; }

        public SPFeaturePropertyCollection Properties
        {
            get { return this.Definition == null ? new SPFeaturePropertyCollection(new System.Collections.Generic.Dictionary<string, string>()) : this.Definition.Properties; }
        }

        public Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }
    }
}
