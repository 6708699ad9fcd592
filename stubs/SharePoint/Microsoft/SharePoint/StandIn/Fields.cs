// Stand-in for SharePoint Server 2013: field names and field schema XML.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.SharePoint.StandIn
{
    internal static class Fields
    {
        /// <summary>The internal name SharePoint makes of a display name: other characters than letters and digits as _xHHHH_, at most 32 characters.</summary>
        public static string EncodeName(string displayName)
        {
            StringBuilder name = new StringBuilder();
            foreach (char c in displayName ?? string.Empty)
            {
                string part = (c < 128 && char.IsLetterOrDigit(c)) || c == '_' ? c.ToString() : "_x" + ((int)c).ToString("x4", CultureInfo.InvariantCulture) + "_";
                if (name.Length + part.Length > 32)
                {
                    break;
                }

                name.Append(part);
            }

            return name.ToString();
        }

        private static readonly string[] Known = { "ID", "Name", "StaticName", "DisplayName", "Type", "Required", "Hidden", "ReadOnly", "Sealed", "Group", "Description", "Indexed", "EnforceUniqueValues", "FromBaseType" };

        /// <summary>Reads a Field element into the field's data (the id only when it has none yet).</summary>
        public static void FromSchema(XElement element, FieldData field)
        {
            Func<string, string> a = name => (string)element.Attribute(name);
            Func<string, bool> flag = name => string.Equals(a(name), "TRUE", StringComparison.OrdinalIgnoreCase);
            if (a("ID") != null)
            {
                field.Id = new Guid(a("ID"));
            }

            field.InternalName = a("Name") ?? a("StaticName") ?? EncodeName(a("DisplayName"));
            field.StaticName = a("StaticName") ?? field.InternalName;
            field.Title = a("DisplayName") ?? field.InternalName;
            string type = a("Type") ?? "Text";
            field.TypeAsString = type;
            SPFieldType parsed;
            if (type == "UserMulti")
            {
                parsed = SPFieldType.User;
                field.Attributes["Mult"] = "TRUE";
            }
            else if (type == "LookupMulti")
            {
                parsed = SPFieldType.Lookup;
                field.Attributes["Mult"] = "TRUE";
            }
            else if (!Enum.TryParse(type, out parsed))
            {
                parsed = SPFieldType.Invalid;
                if (type.EndsWith("Multi", StringComparison.Ordinal))
                {
                    field.Attributes["Mult"] = "TRUE";
                }
            }

            field.Type = (int)parsed;
            field.Required = flag("Required");
            field.Hidden = flag("Hidden");
            field.ReadOnlyField = flag("ReadOnly");
            field.Sealed = flag("Sealed");
            field.Indexed = flag("Indexed");
            field.EnforceUniqueValues = flag("EnforceUniqueValues");
            field.Group = a("Group") ?? string.Empty;
            field.Description = a("Description") ?? string.Empty;
            foreach (XAttribute attribute in element.Attributes().Where(x => !Known.Contains(x.Name.LocalName)))
            {
                field.Attributes[attribute.Name.LocalName] = attribute.Value;
            }

            XElement choices = element.Elements().FirstOrDefault(e => e.Name.LocalName == "CHOICES");
            field.Choices = choices == null ? field.Choices : choices.Elements().Select(e => e.Value).ToList();
            XElement defaultValue = element.Elements().FirstOrDefault(e => e.Name.LocalName == "Default");
            if (defaultValue != null)
            {
                field.DefaultValue = defaultValue.Value;
            }

            XElement formula = element.Elements().FirstOrDefault(e => e.Name.LocalName == "Formula");
            if (formula != null)
            {
                field.Attributes["Formula"] = formula.Value;
            }
        }
    }
}
