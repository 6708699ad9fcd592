// Stand-in for SharePoint Server 2013: evaluates a CAML query (Where, OrderBy, RowLimit, paging, folder scope) on a list's items.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.StandIn
{
    internal static class Caml
    {
        public static SPListItemCollection Run(SPList list, SPQuery query)
        {
            ListData data = list.Data;
            SPWeb web = list.ParentWeb;
            string folder = query.Folder == null ? data.RootFolder.Url : query.Folder.Url;
            string scope = Attribute(query.ViewAttributes, "Scope") ?? "Default";
            IEnumerable<ItemData> items = data.Items;
            switch (scope)
            {
                case "Recursive":
                    items = items.Where(i => i.FileSystemObjectType != 1 && Urls.IsUnder("/" + i.FolderUrl, "/" + folder));
                    break;
                case "RecursiveAll":
                    items = items.Where(i => Urls.IsUnder("/" + i.FolderUrl, "/" + folder));
                    break;
                case "FilesOnly":
                    items = items.Where(i => i.FileSystemObjectType != 1 && Locator.Same(i.FolderUrl, folder));
                    break;
                default:
                    items = items.Where(i => Locator.Same(i.FolderUrl, folder));
                    break;
            }

            XElement root = XElement.Parse("<Query>" + (query.Query ?? string.Empty) + "</Query>");
            XElement where = root.Elements().FirstOrDefault(e => e.Name.LocalName == "Where");
            if (where != null && where.HasElements)
            {
                XElement condition = where.Elements().First();
                items = items.Where(i => Test(web, data, i, condition)).ToList();
            }

            List<ItemData> ordered = items.OrderBy(i => i.Id).ToList();
            XElement orderBy = root.Elements().FirstOrDefault(e => e.Name.LocalName == "OrderBy");
            if (orderBy != null)
            {
                IOrderedEnumerable<ItemData> sorted = null;
                foreach (XElement fieldRef in orderBy.Elements().Where(e => e.Name.LocalName == "FieldRef"))
                {
                    string name = (string)fieldRef.Attribute("Name");
                    bool descending = string.Equals((string)fieldRef.Attribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase);
                    Func<ItemData, object> key = i => SortKey(Value(web, data, i, name));
                    sorted = sorted == null
                        ? (descending ? ordered.OrderByDescending(key, Comparer.Instance) : ordered.OrderBy(key, Comparer.Instance))
                        : (descending ? sorted.ThenByDescending(key, Comparer.Instance) : sorted.ThenBy(key, Comparer.Instance));
                }

                if (sorted != null)
                {
                    ordered = sorted.ThenBy(i => i.Id).ToList();
                }
            }

            if (query.ListItemCollectionPosition != null)
            {
                int after = PagingId(query.ListItemCollectionPosition.PagingInfo);
                int index = ordered.FindIndex(i => i.Id == after);
                ordered = index < 0 ? ordered.Where(i => i.Id > after).ToList() : ordered.Skip(index + 1).ToList();
            }

            SPListItemCollectionPosition next = null;
            if (query.RowLimit > 0 && ordered.Count > query.RowLimit)
            {
                ordered = ordered.Take((int)query.RowLimit).ToList();
                // Only p_ID goes into the paging string, even when OrderBy is set, and the next
                // page resumes after that item's place in the sorted list. SharePoint also adds
                // the sort fields' values as p_ entries.
                next = new SPListItemCollectionPosition("Paged=TRUE&p_ID=" + ordered.Last().Id.ToString(CultureInfo.InvariantCulture));
            }

            return new SPListItemCollection(list, ordered.Select(i => i.Id).ToList(), next);
        }

        private static int PagingId(string pagingInfo)
        {
            foreach (string part in (pagingInfo ?? string.Empty).Split('&'))
            {
                int id;
                if (part.StartsWith("p_ID=", StringComparison.OrdinalIgnoreCase) && int.TryParse(part.Substring(5), out id))
                {
                    return id;
                }
            }

            return 0;
        }

        private static string Attribute(string attributes, string name)
        {
            if (string.IsNullOrEmpty(attributes))
            {
                return null;
            }

            XElement element = XElement.Parse("<a " + attributes + " />");
            return (string)element.Attribute(name);
        }

        private static object Value(SPWeb web, ListData list, ItemData item, string name)
        {
            if (ItemValues.IsComputed(name))
            {
                return ItemValues.Computed(web, list, item, name);
            }

            // A name that matches no field gives null here, so a Where or OrderBy on an unknown
            // field treats its value as empty. SharePoint rejects such a query with an
            // SPException.
            FieldData field = list.FindField(name);
            object value;
            return field != null && item.Values.TryGetValue(field.InternalName, out value) ? value : null;
        }

        private static bool Test(SPWeb web, ListData list, ItemData item, XElement condition)
        {
            string op = condition.Name.LocalName;
            if (op == "And")
            {
                return condition.Elements().All(c => Test(web, list, item, c));
            }

            if (op == "Or")
            {
                return condition.Elements().Any(c => Test(web, list, item, c));
            }

            XElement fieldRef = condition.Elements().First(e => e.Name.LocalName == "FieldRef");
            string name = (string)fieldRef.Attribute("Name");
            if (name == null && fieldRef.Attribute("ID") != null)
            {
                FieldData byId = list.Fields.Find(f => f.Id == new Guid((string)fieldRef.Attribute("ID")));
                name = byId == null ? null : byId.InternalName;
            }

            bool lookupId = string.Equals((string)fieldRef.Attribute("LookupId"), "TRUE", StringComparison.OrdinalIgnoreCase);
            object actual = Value(web, list, item, name);
            if (op == "IsNull")
            {
                return actual == null || (actual is string && ((string)actual).Length == 0);
            }

            if (op == "IsNotNull")
            {
                return !(actual == null || (actual is string && ((string)actual).Length == 0));
            }

            List<XElement> valueElements = op == "In"
                ? condition.Elements().Where(e => e.Name.LocalName == "Values").SelectMany(v => v.Elements()).ToList()
                : condition.Elements().Where(e => e.Name.LocalName == "Value").ToList();
            // A condition with no Value element, such as Membership, matches no item in this stub.
            // SharePoint evaluates Membership against groups and users.
            if (valueElements.Count == 0)
            {
                return false;
            }

            string type = (string)valueElements[0].Attribute("Type") ?? "Text";
            List<object> actuals = Parts(actual, lookupId);
            if (op == "Neq" || op == "NotIncludes")
            {
                // Differs from the value: none of the item's values (a multi value has several) equals it.
                object expected = Expected(web, valueElements[0], type, lookupId);
                return !actuals.Any(a => Compare("Eq", Convert(a, type, IncludesTime(valueElements[0])), expected));
            }

            return valueElements.Any(v =>
            {
                object expected = Expected(web, v, type, lookupId);
                return actuals.Any(a => Compare(op, Convert(a, type, IncludesTime(v)), expected));
            });
        }

        private static bool IncludesTime(XElement value)
        {
            return string.Equals((string)value.Attribute("IncludeTimeValue"), "TRUE", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The values to compare: a lookup or user value "id;#text" gives its id or its text; a multi value each of them.</summary>
        private static List<object> Parts(object actual, bool lookupId)
        {
            string text = actual as string;
            if (text == null || !text.Contains(";#"))
            {
                return new List<object> { actual };
            }

            string[] parts = text.Split(new[] { ";#" }, StringSplitOptions.None);
            List<object> result = new List<object>();
            int dummy;
            if (parts.Length >= 2 && int.TryParse(parts[0], out dummy))
            {
                for (int i = 0; i + 1 < parts.Length; i += 2)
                {
                    result.Add(lookupId ? parts[i] : parts[i + 1]);
                }
            }
            else
            {
                result.AddRange(parts.Where(p => p.Length > 0));
            }

            return result;
        }

        private static object Expected(SPWeb web, XElement value, string type, bool lookupId)
        {
            XElement inner = value.Elements().FirstOrDefault();
            if (inner != null && inner.Name.LocalName == "UserID")
            {
                UserData user = web.Site.Data.FindUser(web.Site.LoginName);
                return user == null ? -1 : (object)(double)user.Id;
            }

            if (inner != null && inner.Name.LocalName == "Today")
            {
                int offset = (int?)inner.Attribute("OffsetDays") ?? (int?)inner.Attribute("Offset") ?? 0;
                return DateTime.Today.AddDays(offset);
            }

            if (inner != null && inner.Name.LocalName == "Now")
            {
                return DateTime.Now;
            }

            return Convert(value.Value, lookupId && (type == "Lookup" || type == "User") ? "Integer" : type, IncludesTime(value));
        }

        private static object Convert(object value, string type, bool includeTime)
        {
            if (value == null)
            {
                return null;
            }

            switch (type)
            {
                case "Integer":
                case "Counter":
                case "Number":
                case "Currency":
                case "ModStat":
                case "Lookup" when IsNumber(value):
                case "User" when IsNumber(value):
                    double number;
                    return double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : System.Convert.ToString(value, CultureInfo.InvariantCulture);
                case "DateTime":
                    DateTime date;
                    if (value is DateTime)
                    {
                        date = (DateTime)value;
                    }
                    else if (!DateTime.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeLocal, out date))
                    {
                        return value.ToString();
                    }
                    else
                    {
                        date = date.ToLocalTime();
                    }

                    return includeTime ? date : date.Date;
                case "Boolean":
                    string flag = System.Convert.ToString(value, CultureInfo.InvariantCulture);
                    return flag == "1" || string.Equals(flag, "TRUE", StringComparison.OrdinalIgnoreCase);
                case "Guid":
                    Guid guid;
                    return Guid.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), out guid) ? (object)guid : value.ToString();
                default:
                    return System.Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static bool IsNumber(object value)
        {
            double number;
            return double.TryParse(System.Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        private static bool Compare(string op, object actual, object expected)
        {
            if (actual == null)
            {
                return op == "Neq" && expected != null;
            }

            switch (op)
            {
                case "Eq":
                case "In":
                case "Includes":
                    return Comparer.Instance.Compare(actual, expected) == 0;
                case "Neq":
                case "NotIncludes":
                    return Comparer.Instance.Compare(actual, expected) != 0;
                case "Gt":
                    return Comparer.Instance.Compare(actual, expected) > 0;
                case "Geq":
                    return Comparer.Instance.Compare(actual, expected) >= 0;
                case "Lt":
                    return Comparer.Instance.Compare(actual, expected) < 0;
                case "Leq":
                    return Comparer.Instance.Compare(actual, expected) <= 0;
                case "Contains":
                    return actual.ToString().IndexOf(expected.ToString(), StringComparison.OrdinalIgnoreCase) >= 0;
                case "BeginsWith":
                    return actual.ToString().StartsWith(expected.ToString(), StringComparison.OrdinalIgnoreCase);
                default:
                    // DateRangesOverlap reaches this branch and throws in this stub, though
                    // SharePoint supports it.
                    throw new SPException("The CAML operator " + op + " is not known.");
            }
        }

        private static object SortKey(object value)
        {
            return value is int || value is long ? System.Convert.ToDouble(value, CultureInfo.InvariantCulture) : value;
        }

        /// <summary>Compares values of one kind (numbers, dates, text case-insensitively); nulls come first.</summary>
        private sealed class Comparer : IComparer<object>
        {
            public static readonly Comparer Instance = new Comparer();

            public int Compare(object x, object y)
            {
                if (x == null || y == null)
                {
                    return x == null ? (y == null ? 0 : -1) : 1;
                }

                if (x is IComparable && x.GetType() == y.GetType())
                {
                    return x is string ? string.Compare((string)x, (string)y, StringComparison.OrdinalIgnoreCase) : ((IComparable)x).CompareTo(y);
                }

                if (IsNumber(x) && IsNumber(y))
                {
                    return System.Convert.ToDouble(x, CultureInfo.InvariantCulture).CompareTo(System.Convert.ToDouble(y, CultureInfo.InvariantCulture));
                }

                return string.Compare(System.Convert.ToString(x, CultureInfo.InvariantCulture), System.Convert.ToString(y, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
