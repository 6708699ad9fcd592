// Stand-in for SharePoint Server 2013: the stored definition of a field (column).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>A field: its identity, type and the attributes of its schema.</summary>
    [Serializable]
    internal class FieldData
    {
        public Guid Id = Guid.NewGuid();
        public string InternalName;
        public string StaticName;
        public string Title;
        public int Type;
        public string TypeAsString;
        public string Group = string.Empty;
        public string Description = string.Empty;
        public string DefaultValue;
        public bool Required;
        public bool Hidden;
        public bool ReadOnlyField;
        public bool Sealed;
        public bool FromBaseType;
        public bool? CanToggleHidden;
        public bool Indexed;
        public bool EnforceUniqueValues;
        public List<string> Choices = new List<string>();
        /// <summary>The other attributes of the field's schema (lookup list, formula, format …).</summary>
        public Dictionary<string, string> Attributes = new Dictionary<string, string>(StringComparer.Ordinal);

        public string Attribute(string name)
        {
            string value;
            return this.Attributes.TryGetValue(name, out value) ? value : null;
        }

        public FieldData Clone()
        {
            FieldData copy = (FieldData)this.MemberwiseClone();
            copy.Choices = new List<string>(this.Choices);
            copy.Attributes = new Dictionary<string, string>(this.Attributes, StringComparer.Ordinal);
            return copy;
        }
    }
}
