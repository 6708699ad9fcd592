// Stand-in for SharePoint Server 2013: the stored state of the whole farm (its configuration and content databases).
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>The whole farm as it is kept in the farm file: persisted objects and site collections.</summary>
    [Serializable]
    internal class FarmData
    {
        public Guid Id;
        public List<PersistedObjectData> Objects = new List<PersistedObjectData>();
        public List<SiteData> Sites = new List<SiteData>();

        /// <summary>The version of each activated feature, by "&lt;parent id&gt;/&lt;feature id&gt;" (see SPFeature).</summary>
        [System.Runtime.Serialization.OptionalField]
        public Dictionary<string, Version> FeatureVersions = new Dictionary<string, Version>();
        [OptionalField]
        public long NextChangeNumber = 1;
        [OptionalField]
        public List<TermStoreData> TermStores = new List<TermStoreData>();

        public PersistedObjectData FindObject(Guid id)
        {
            return this.Objects.Find(o => o.Id == id);
        }

        public SiteData FindSite(Guid id)
        {
            return this.Sites.Find(s => s.Id == id);
        }
    }
}
