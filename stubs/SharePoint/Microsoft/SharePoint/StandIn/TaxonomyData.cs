// Stand-in for SharePoint Server 2013: the stored term stores of the managed metadata service.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    [Serializable]
    internal class TermStoreData
    {
        public Guid Id = Guid.NewGuid();
        public string Name;
        public List<TaxonomyGroupData> Groups = new List<TaxonomyGroupData>();
    }

    [Serializable]
    internal class TaxonomyGroupData
    {
        public Guid Id = Guid.NewGuid();
        public string Name;
        public List<TermSetData> TermSets = new List<TermSetData>();
    }

    [Serializable]
    internal class TermSetData
    {
        public Guid Id = Guid.NewGuid();
        public string Name;
        public List<TermData> Terms = new List<TermData>();
    }

    [Serializable]
    internal class TermData
    {
        public Guid Id = Guid.NewGuid();
        public string Name;
        public List<TermLabelData> Labels = new List<TermLabelData>();
        public List<TermData> Terms = new List<TermData>();
    }

    [Serializable]
    internal class TermLabelData
    {
        public int Language;
        public string Value;
    }
}
