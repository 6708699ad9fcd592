/*
 * Builds queries from search expressions with QueryExpression.Parse on a Notes list of a
 * DeploymentFarm. The tests compare the CAML produced by CreateSPQuery, and run Execute to check
 * which items come back and in what order. The last test walks a 500-item list with
 * SPListItemIterator and counts the callbacks, to show that each item is visited once.
 */
using System;
using System.Linq;
using AldaTec.Platform.Query;
using AldaTec.Query;
using Microsoft.SharePoint;
using Xunit;

namespace AldaTec.Tests.Deployment
{
    /// <summary>A list query written as a search expression: the CAML it builds and the items it finds.</summary>
    [Collection("SharePoint farm")]
    public class QueryTests : IDisposable
    {
        private readonly DeploymentFarm farm = new DeploymentFarm();

        public void Dispose()
        {
            this.farm.Dispose();
        }

        [Fact]
        public void ParsedQueryBuildsCamlAndReturnsTheMatchingItems()
        {
            using (var site = new SPSite(DeploymentFarm.Url + "/"))
            using (SPWeb web = site.OpenWeb())
            {
                SPList list = DeploymentFarm.CreateNotesList(web);
                foreach (var values in new[] { new[] { "Alpha", "Final" }, new[] { "Beta", "Draft" }, new[] { "Gamma", "Final" } })
                {
                    SPListItem item = list.AddItem();
                    item["Title"] = values[0];
                    item["Category"] = values[1];
                    item.Update();
                }

                // "Category=Final" becomes an Eq on Category, "Title:Bet" becomes a Contains on
                // Title, and OR joins the two.
                var query = new BRIRERELListQuery(list) { WhereExpression = QueryExpression.Parse("Category=Final OR Title:Bet") };
                // The leading minus sorts Title descending, which gives Ascending="FALSE".
                query.SortColumns.Add("-Title");

                Assert.Equal(
                    "<Where><Or><Eq><FieldRef Name=\"Category\"/><Value Type=\"Text\">Final</Value></Eq><Contains><FieldRef Name=\"Title\"/><Value Type=\"Text\">Bet</Value></Contains></Or></Where><OrderBy><FieldRef Name=\"Title\" Ascending=\"FALSE\"/></OrderBy>",
                    query.CreateSPQuery().Query);
                // Alpha and Gamma match Final, and Beta matches "Bet". Sorted by title descending,
                // that gives Gamma, Beta, Alpha.
                Assert.Equal(new[] { "Gamma", "Beta", "Alpha" }, query.Execute().Cast<SPListItem>().Select(i => (string)i["Title"]).ToArray());
            }
        }

        [Fact]
        public void ValueWithMarkupFindsTheItem()
        {
            using (var site = new SPSite(DeploymentFarm.Url + "/"))
            using (SPWeb web = site.OpenWeb())
            {
                SPList list = DeploymentFarm.CreateNotesList(web);
                SPListItem item = list.AddItem();
                item["Title"] = "R&D <new>";
                item.Update();

                // The quoted value contains & and <. Finding exactly one item shows that the
                // markup characters were kept as a literal value.
                var query = new BRIRERELListQuery(list) { WhereExpression = QueryExpression.Parse("Title=\"R&D <new>\"") };
                Assert.Equal(1, query.Execute().Count);
            }
        }

        [Fact]
        public void IteratorWalksTheRootFolderOnceWhenTheLastPageIsFull()
        {
            using (var site = new SPSite(DeploymentFarm.Url + "/"))
            using (SPWeb web = site.OpenWeb())
            {
                SPList list = web.Lists[web.Lists.Add("Bulk", "", SPListTemplateType.GenericList)];
                for (int i = 0; i < 500; i++)
                {
                    list.AddItem().Update();
                }

                int count = 0;
                // Returning true keeps the walk going. The 1000 bound would only stop it if items
                // were visited repeatedly, and the count of 500 shows each item came once.
                new SPListItemIterator(list).EnumerateItems(null, item => ++count <= 1000);
                Assert.Equal(500, count);
            }
        }
    }
}
