using System;
using System.Linq;
using AldaTec.CopyMove;
using Microsoft.SharePoint;
using Xunit;

namespace AldaTec.Tests.CopyMove
{
    /// <summary>
    /// CopyMove's processor run behind its licence check: the export of the source through the
    /// platform's deployment engine and the import into the target.
    /// </summary>
    [Collection("SharePoint farm")]
    public class ProcessorTests : IDisposable
    {
        private readonly ProcessorFarm farm = new ProcessorFarm();

        public void Dispose()
        {
            this.farm.Dispose();
        }

        [Fact]
        public void CopiesTwoDocumentsWithMetadataAndVersionsToAnotherSitesLibrary()
        {
            using (SPSite site = new SPSite(ProcessorFarm.Root + "/"))
            {
                SPList source = site.RootWeb.Lists["Documents"];
                source.EnableVersioning = true;
                source.Update();
                ProcessorFarm.AddDocument(site.RootWeb, "Shared Documents", "a.txt", "First", "a one", "a two");
                ProcessorFarm.AddDocument(site.RootWeb, "Shared Documents", "b.txt", "Second", "b one");
            }

            CopyMoveItemTransaction transaction = new CopyMoveItemTransaction(Guid.NewGuid().ToString());
            transaction.SourceUrl = ProcessorFarm.Root + "/Shared Documents";
            transaction.TargetUrl = ProcessorFarm.Root + "/sites/target/Shared Documents";
            transaction.Items = new[] { "a.txt", "b.txt" };
            transaction.IncludeVersions = true;

            CopyMoveProcessor processor = this.farm.CreateProcessor();
            CopyMoveResult result = processor.GetResult(processor.TransactLicensed(CopyMoveOperation.Copy, transaction));

            Assert.True(result.ErrorCode == CopyMoveErrorCode.Success, string.Join(" | ", (result.Errors ?? new CopyMoveMessage[0]).Select(m => m.Text)));
            using (SPSite target = new SPSite(ProcessorFarm.Root + "/sites/target"))
            {
                SPFile a = target.RootWeb.GetFile("Shared Documents/a.txt");
                SPFile b = target.RootWeb.GetFile("Shared Documents/b.txt");
                Assert.True(a.Exists && b.Exists);
                Assert.Equal("a two", ProcessorFarm.ReadText(a));
                Assert.Equal("First", a.Item["Title"]);
                Assert.Equal("Second", b.Item["Title"]);
                Assert.Equal(2, a.Item.Versions.Count);
            }

            using (SPSite site = new SPSite(ProcessorFarm.Root + "/"))
            {
                Assert.True(site.RootWeb.GetFile("Shared Documents/a.txt").Exists);
            }
        }
    }
}
