// Stand-in for SharePoint Server 2013: runs search queries on the farm's content (sites, webs, lists, items), trimmed to what the user may see.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.Office.Server.Search.Query
{
    /// <summary>
    /// Searches the content of the farm as it is now (the stand-in's index is the content itself). The
    /// query text is keyword query language: words (matched in the title), property restrictions
    /// name:value or name:"value" (a trailing * matches a prefix), OR between terms; the hidden
    /// constraints are added with AND. Each row has the managed properties Title, Path, Site,
    /// SiteName, ListUrl, contentclass (STS_Site, STS_Web, STS_List_&lt;template&gt;,
    /// STS_ListItem_&lt;template&gt;), ContentTypeId, LastModifiedTime, isDefaultView, DocId and Rank.
    /// </summary>
    public sealed class SearchExecutor
    {
        private static readonly string[] DefaultProperties = { "Title", "Path", "contentclass", "LastModifiedTime", "Rank", "DocId" };

        public ResultTableCollection ExecuteQuery(Query query)
        {
            List<Dictionary<string, object>> rows = Documents(query.Site == null ? Principals.CurrentLoginName : query.Site.LoginName);
            string text = (query.QueryText ?? string.Empty).Trim();
            if (text.Length == 0)
            {
                throw new SearchQueryException("The query text is empty.");
            }

            // EnableStemming, EnablePhonetic, EnableQueryRules, EnableSpellcheck and EnableSorting
            // are never read here, so they change nothing in this stub and the sort list is
            // applied even when EnableSorting is false; SharePoint applies each of them.
            Func<Dictionary<string, object>, bool> match = Parse(text, query.KeywordInclusion);
            if (!string.IsNullOrEmpty(query.HiddenConstraints))
            {
                Func<Dictionary<string, object>, bool> hidden = Parse(query.HiddenConstraints, KeywordInclusion.AllKeywords);
                Func<Dictionary<string, object>, bool> visible = match;
                match = r => visible(r) && hidden(r);
            }

            List<Dictionary<string, object>> found = rows.Where(match).ToList();
            if (query.TrimDuplicates)
            {
                found = found.GroupBy(r => r["Path"] as string, StringComparer.OrdinalIgnoreCase).Select(g => g.First()).ToList();
            }

            IOrderedEnumerable<Dictionary<string, object>> sorted = null;
            foreach (KeyValuePair<string, SortDirection> sort in query.SortList.Count == 0 ? new[] { new KeyValuePair<string, SortDirection>("Rank", SortDirection.Descending) } : query.SortList.ToArray())
            {
                Func<Dictionary<string, object>, object> key = r => r.ContainsKey(sort.Key) && r[sort.Key] != DBNull.Value ? r[sort.Key] : null;
                bool descending = sort.Value == SortDirection.Descending;
                sorted = sorted == null
                    ? (descending ? found.OrderByDescending(key, Comparer.Instance) : found.OrderBy(key, Comparer.Instance))
                    : (descending ? sorted.ThenByDescending(key, Comparer.Instance) : sorted.ThenBy(key, Comparer.Instance));
            }

            List<Dictionary<string, object>> page = sorted.Skip(Math.Max(0, query.StartRow)).Take(query.RowLimit > 0 ? query.RowLimit : 10).ToList();
            DataTable table = new DataTable("RelevantResults");
            IEnumerable<string> columns = query.SelectProperties.Count == 0 ? DefaultProperties : query.SelectProperties.Cast<string>();
            foreach (string column in columns.Distinct(StringComparer.OrdinalIgnoreCase))
            {
                table.Columns.Add(column, typeof(object));
            }

            foreach (Dictionary<string, object> row in page)
            {
                DataRow data = table.NewRow();
                foreach (DataColumn column in table.Columns)
                {
                    object value;
                    data[column] = row.TryGetValue(column.ColumnName, out value) && value != null ? value : DBNull.Value;
                }

                table.Rows.Add(data);
            }

            return new ResultTableCollection(new List<ResultTable> { new ResultTable(KnownTableTypes.RelevantResults, table, found.Count) });
        }

        /// <summary>One row per site collection, web, list and list item of the farm's content web applications that the user may open.</summary>
        private static List<Dictionary<string, object>> Documents(string login)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            FarmData farm = FarmStore.Data;
            if (farm == null)
            {
                throw new SearchQueryException("This server is not joined to a farm.");
            }

            long docId = 1;
            foreach (SiteData siteData in farm.Sites.ToList())
            {
                using (SPSite site = new SPSite(siteData.Id, new SPUserToken(login)))
                {
                    foreach (WebData webData in siteData.Webs)
                    {
                        SPWeb web = site.OpenWeb(webData.Id);
                        if (!web.DoesUserHavePermissions(SPBasePermissions.Open))
                        {
                            continue;
                        }

                        string webUrl = web.Url;
                        rows.Add(Row(docId++, web.IsRootWeb ? "STS_Site" : "STS_Web", web.Title, webUrl, webUrl, site.Url, null, null, webData.LastItemModifiedDate.ToLocalTime(), null));
                        foreach (ListData listData in webData.Lists.Where(l => !l.Hidden))
                        {
                            SPList list = SPList.Create(web, listData);
                            if (!list.DoesUserHavePermissions(SPBasePermissions.ViewListItems))
                            {
                                continue;
                            }

                            string template = ((SPListTemplateType)listData.BaseTemplate).ToString();
                            string listUrl = site.MakeFullUrl(list.RootFolder.ServerRelativeUrl);
                            rows.Add(Row(docId++, "STS_List_" + template, listData.Title, site.MakeFullUrl(list.DefaultViewUrl), webUrl, site.Url, listUrl, null, listData.LastItemModifiedDate.ToLocalTime(), true));
                            foreach (ItemData item in listData.Items)
                            {
                                SPListItem listItem = new SPListItem(list, item.Id);
                                if (!listItem.DoesUserHavePermissions(SPBasePermissions.ViewListItems))
                                {
                                    continue;
                                }

                                object title;
                                string itemTitle = item.Values.TryGetValue("Title", out title) && title != null && title.ToString().Length > 0 ? title.ToString() : item.LeafName;
                                string path = site.MakeFullUrl(Urls.Combine(web.ServerRelativeUrl, item.Url));
                                object modified;
                                DateTime lastModified = item.Values.TryGetValue("Modified", out modified) && modified is DateTime ? (DateTime)modified : listData.LastItemModifiedDate.ToLocalTime();
                                rows.Add(Row(docId++, "STS_ListItem_" + template, itemTitle, path, webUrl, site.Url, listUrl, item.ContentTypeId, lastModified, null));
                            }
                        }
                    }
                }
            }

            return rows;
        }

        /// <summary>
        /// Rank here depends only on the order in which rows are gathered, 1000.0 / DocId: the
        /// first row gets 1000, the fourth 250. SharePoint computes rank from the ranking model and
        /// the query text instead.
        /// </summary>
        private static Dictionary<string, object> Row(long docId, string contentClass, string title, string path, string webUrl, string siteUrl, string listUrl, string contentTypeId, DateTime modified, bool? isDefaultView)
        {
            return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
            {
                { "DocId", docId },
                { "Rank", 1000.0 / docId },
                { "contentclass", contentClass },
                { "Title", title },
                { "Path", path },
                { "Site", webUrl },
                { "SPWebUrl", webUrl },
                { "SiteName", siteUrl },
                { "ListUrl", listUrl },
                { "ContentTypeId", contentTypeId },
                { "LastModifiedTime", modified },
                { "isDefaultView", isDefaultView.HasValue ? (object)isDefaultView.Value : null },
            };
        }

        /// <summary>A predicate for the query text: terms joined by OR (explicit) or by AND/OR (the keyword inclusion).</summary>
        private static Func<Dictionary<string, object>, bool> Parse(string text, KeywordInclusion inclusion)
        {
            // Only OR, AND, name:value, name:"value" and plain or quoted words are recognized.
            // NOT, a leading minus, parentheses and comparison operators such as > or <> are not
            // parsed as operators, so they end up as words matched against the title, unlike
            // SharePoint's keyword query language.
            List<List<Func<Dictionary<string, object>, bool>>> groups = new List<List<Func<Dictionary<string, object>, bool>>> { new List<Func<Dictionary<string, object>, bool>>() };
            foreach (Match token in Regex.Matches(text, "(?<name>[\\w.]+):\"(?<value>[^\"]*)\"|(?<name>[\\w.]+):(?<value>\\S+)|\"(?<word>[^\"]*)\"|(?<word>\\S+)"))
            {
                if (token.Groups["word"].Success && token.Value == "OR")
                {
                    groups.Add(new List<Func<Dictionary<string, object>, bool>>());
                    continue;
                }

                if (token.Groups["word"].Success && token.Value == "AND")
                {
                    continue;
                }

                groups[groups.Count - 1].Add(token.Groups["name"].Success ? Restriction(token.Groups["name"].Value, token.Groups["value"].Value) : Word(token.Groups["word"].Value));
            }

            return row => groups.Where(g => g.Count > 0).Any(g => inclusion == KeywordInclusion.AnyKeyword ? g.Any(t => t(row)) : g.All(t => t(row)));
        }

        /// <summary>
        /// A word matches anywhere inside the title, so "port" finds "Report" even without a
        /// trailing *. SharePoint matches whole words, or prefixes ending in *, across the
        /// full-text index.
        /// </summary>
        private static Func<Dictionary<string, object>, bool> Word(string word)
        {
            string trimmed = word.TrimEnd('*');
            return row => (row["Title"] as string ?? string.Empty).IndexOf(trimmed, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static Func<Dictionary<string, object>, bool> Restriction(string name, string value)
        {
            bool prefix = value.EndsWith("*", StringComparison.Ordinal);
            string expected = value.TrimEnd('*');
            return row =>
            {
                object actual;
                if (!row.TryGetValue(name, out actual) || actual == null)
                {
                    return false;
                }

                string text = Convert.ToString(actual, CultureInfo.InvariantCulture);
                if (string.Equals(name, "Site", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "Path", StringComparison.OrdinalIgnoreCase))
                {
                    return text.StartsWith(expected.TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
                }

                return prefix ? text.StartsWith(expected, StringComparison.OrdinalIgnoreCase) : string.Equals(text, expected, StringComparison.OrdinalIgnoreCase);
            };
        }

        private sealed class Comparer : IComparer<object>
        {
            public static readonly Comparer Instance = new Comparer();

            public int Compare(object x, object y)
            {
                if (x == null || y == null)
                {
                    return x == null ? (y == null ? 0 : -1) : 1;
                }

                if (x.GetType() == y.GetType() && x is IComparable)
                {
                    return x is string ? string.Compare((string)x, (string)y, StringComparison.OrdinalIgnoreCase) : ((IComparable)x).CompareTo(y);
                }

                return string.Compare(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}
