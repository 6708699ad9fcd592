// Stand-in for SharePoint Server 2013: a stored term store of the managed metadata service.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A term store with its groups, term sets, terms and labels.</summary>
    [Serializable]
    internal class TermStoreData
    {
        public Guid Id;
        public string Name;
        public List<TermGroupData> Groups = new List<TermGroupData>();
    }

    /// <summary>A group of term sets.</summary>
    [Serializable]
    internal class TermGroupData
    {
        public Guid Id;
        public string Name;
        public List<TermSetData> TermSets = new List<TermSetData>();
    }

    /// <summary>A term set and its terms.</summary>
    [Serializable]
    internal class TermSetData
    {
        public Guid Id;
        public string Name;
        public List<TermData> Terms = new List<TermData>();
    }

    /// <summary>A term with its labels (one per language, the default one first).</summary>
    [Serializable]
    internal class TermData
    {
        public Guid Id;
        public string Name;
        public Guid ParentId;
        public List<LabelData> Labels = new List<LabelData>();
    }

    /// <summary>A label of a term.</summary>
    [Serializable]
    internal class LabelData
    {
        public int Language;
        public string Value;
    }
}
