// Stand-in for SharePoint Server 2013: one change that SharePoint makes to the web.config of its web applications.
using System;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>A node or attribute (Name, an XPath relative to Path) that SharePoint ensures in web.config.</summary>
    [Serializable]
    public class SPWebConfigModification
    {
        public enum SPWebConfigModificationType
        {
            EnsureChildNode = 0,
            EnsureAttribute = 1,
            EnsureSection = 2
        }

        public SPWebConfigModification()
        {
        }

        public SPWebConfigModification(string name, string xpath)
        {
            this.Name = name;
            this.Path = xpath;
        }

        public string Name { get; set; }

        public string Path { get; set; }

        public string Owner { get; set; }

        public uint Sequence { get; set; }

        public SPWebConfigModificationType Type { get; set; }

        public string Value { get; set; }
    }
}
