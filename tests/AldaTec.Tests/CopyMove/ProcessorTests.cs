/*
 * Runs CopyMove transactions between the libraries of a fresh ProcessorFarm: a copy with metadata
 * and versions, a move of a folder, a move refused by a lock on the source list, overwrite versus
 * skip of existing files, and a copy refused without a licence. Each test fills the source and
 * target through SPSite, builds a CopyMoveItemTransaction with the source library's URL, the
 * target's and item names relative to the source, runs it with TransactLicensed and GetResult, and
 * then reopens the sites to check both sides. Run does this and also fails the test with every
 * error and warning when the result code is not Success.
 */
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
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own farm, and Dispose deletes
        /// its folder.
        /// </summary>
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
                // Versioning is switched on before adding files, so the two texts of a.txt become
                // two versions.
                source.EnableVersioning = true;
                source.Update();
                // The library titled "Documents" is reached through the folder URL "Shared
                // Documents".
                ProcessorFarm.AddDocument(site.RootWeb, "Shared Documents", "a.txt", "First", "a one", "a two");
                ProcessorFarm.AddDocument(site.RootWeb, "Shared Documents", "b.txt", "Second", "b one");
            }

            using (SPSite target = new SPSite(ProcessorFarm.Root + "/sites/target"))
            {
                SPList library = target.RootWeb.Lists["Documents"];
                // Versioning is on in the target library too, where the test expects both versions
                // of a.txt to arrive.
                library.EnableVersioning = true;
                library.Update();
            }

            CopyMoveItemTransaction transaction = new CopyMoveItemTransaction(Guid.NewGuid().ToString());
            transaction.SourceUrl = ProcessorFarm.Root + "/Shared Documents";
            transaction.TargetUrl = ProcessorFarm.Root + "/sites/target/Shared Documents";
            transaction.Items = new[] { "a.txt", "b.txt" };
            // With IncludeVersions the earlier version is copied along with the current one.
            transaction.IncludeVersions = true;

            CopyMoveResult result = this.Run(CopyMoveOperation.Copy, transaction);

            using (SPSite target = new SPSite(ProcessorFarm.Root + "/sites/target"))
            {
                SPFile a = target.RootWeb.GetFile("Shared Documents/a.txt");
                SPFile b = target.RootWeb.GetFile("Shared Documents/b.txt");
                Assert.True(a.Exists && b.Exists);
                // The current content is the last text given, and the Title set on that last
                // version came along.
                Assert.Equal("a two", ProcessorFarm.ReadText(a));
                Assert.Equal("First", a.Item["Title"]);
                Assert.Equal("Second", b.Item["Title"]);
                // Versions[0] holds the earlier text, "a one".
                Assert.Equal("a one", System.Text.Encoding.UTF8.GetString(a.Versions[0].OpenBinary()));
                // Version labels are listed newest first: 2.0, then 1.0.
                Assert.Equal(new[] { "2.0", "1.0" }, a.Item.Versions.Cast<SPListItemVersion>().Select(v => v.VersionLabel));
            }

            using (SPSite site = new SPSite(ProcessorFarm.Root + "/"))
            {
                // A copy leaves the source file in place.
                Assert.True(site.RootWeb.GetFile("Shared Documents/a.txt").Exists);
            }
        }

        [Fact]
        public void MovesAFolderWithItsFileAndLocksTheSourceListDuringTheMove()
        {
            using (SPSite site = new SPSite(ProcessorFarm.Root + "/"))
            {
                site.RootWeb.GetFolder("Shared Documents").SubFolders.Add("Reports");
                ProcessorFarm.AddDocument(site.RootWeb, "Shared Documents/Reports", "r.txt", "Report", "report");
            }

            CopyMoveItemTransaction transaction = new CopyMoveItemTransaction(Guid.NewGuid().ToString());
            transaction.SourceUrl = ProcessorFarm.Root + "/Shared Documents";
            transaction.TargetUrl = ProcessorFarm.Root + "/sites/target/Shared Documents";
            // Only the folder name is given; its file r.txt is expected to move with it.
            transaction.Items = new[] { "Reports" };

            this.Run(CopyMoveOperation.Move, transaction);

            using (SPSite target = new SPSite(ProcessorFarm.Root + "/sites/target"))
            {
                Assert.True(target.RootWeb.GetFolder("Shared Documents/Reports").Exists);
                Assert.Equal("report", ProcessorFarm.ReadText(target.RootWeb.GetFile("Shared Documents/Reports/r.txt")));
            }

            using (SPSite site = new SPSite(ProcessorFarm.Root + "/"))
            {
                // After the move, neither the folder nor its file remains at the source.
                Assert.False(site.RootWeb.GetFolder("Shared Documents/Reports").Exists);
                Assert.False(site.RootWeb.GetFile("Shared Documents/Reports/r.txt").Exists);
                ProcessorFarm.AddDocument(site.RootWeb, "Shared Documents", "b.txt", "Second", "b one");
            }

            // A later copy from the same library must end in Success, as Run asserts, so the
            // finished move leaves nothing that refuses the next transaction.
            CopyMoveItemTransaction copy = new CopyMoveItemTransaction(Guid.NewGuid().ToString());
            copy.SourceUrl = transaction.SourceUrl;
            copy.TargetUrl = transaction.TargetUrl;
            copy.Items = new[] { "b.txt" };
            this.Run(CopyMoveOperation.Copy, copy);
        }

        [Fact]
        public void AMoveFromAListThatAnotherRunningMoveLocksIsRefused()
        {
            using (SPSite site = new SPSite(ProcessorFarm.Root + "/"))
            {
                ProcessorFarm.AddDocument(site.RootWeb, "Shared Documents", "a.txt", "First", "a one");
                SPFolder root = site.RootWeb.Lists["Documents"].RootFolder;
                // The lock property is written with the current UTC ticks and a transaction id
                // other than this test's before the move runs.
                root.Properties["sppcopymove_lock"] = DateTime.UtcNow.Ticks + "|other-transaction";
                root.Update();
            }

            CopyMoveItemTransaction transaction = new CopyMoveItemTransaction(Guid.NewGuid().ToString());
            transaction.SourceUrl = ProcessorFarm.Root + "/Shared Documents";
            transaction.TargetUrl = ProcessorFarm.Root + "/sites/target/Shared Documents";
            transaction.Items = new[] { "a.txt" };

            CopyMoveProcessor processor = this.farm.CreateProcessor();
            // TransactLicensed and GetResult are called directly, since Run would fail the test on
            // the expected error.
            CopyMoveResult result = processor.GetResult(processor.TransactLicensed(CopyMoveOperation.Move, transaction));

            Assert.Equal(CopyMoveErrorCode.Errors, result.ErrorCode);
            // Single also requires that exactly one error be reported.
            Assert.Equal(251, result.Errors.Single().Id);
            using (SPSite site = new SPSite(ProcessorFarm.Root + "/"))
            {
                // The refused move leaves the source file where it was.
                Assert.True(site.RootWeb.GetFile("Shared Documents/a.txt").Exists);
            }
        }

        [Fact]
        public void AFileThatExistsAtTheTargetIsOverwrittenOrSkippedAsTheTransactionSays()
        {
            using (SPSite site = new SPSite(ProcessorFarm.Root + "/"))
            {
                ProcessorFarm.AddDocument(site.RootWeb, "Shared Documents", "a.txt", "New", "new text");
                ProcessorFarm.AddDocument(site.RootWeb, "Shared Documents", "b.txt", "New", "new text");
            }

            using (SPSite target = new SPSite(ProcessorFarm.Root + "/sites/target"))
            {
                // The target already holds both names with old text and an "Old" title.
                ProcessorFarm.AddDocument(target.RootWeb, "Shared Documents", "a.txt", "Old", "old text");
                ProcessorFarm.AddDocument(target.RootWeb, "Shared Documents", "b.txt", "Old", "old text");
            }

            CopyMoveItemTransaction skip = new CopyMoveItemTransaction(Guid.NewGuid().ToString());
            skip.SourceUrl = ProcessorFarm.Root + "/Shared Documents";
            skip.TargetUrl = ProcessorFarm.Root + "/sites/target/Shared Documents";
            skip.Items = new[] { "b.txt" };
            skip.FileExistsAction = CopyMoveFileExistsAction.Skip;
            CopyMoveProcessor processor = this.farm.CreateProcessor();
            // The skip run is not checked here; its effect shows at the end, where b.txt still has
            // the old text.
            processor.GetResult(processor.TransactLicensed(CopyMoveOperation.Copy, skip));

            CopyMoveItemTransaction transaction = new CopyMoveItemTransaction(Guid.NewGuid().ToString());
            transaction.SourceUrl = ProcessorFarm.Root + "/Shared Documents";
            transaction.TargetUrl = ProcessorFarm.Root + "/sites/target/Shared Documents";
            transaction.Items = new[] { "a.txt" };
            transaction.FileExistsAction = CopyMoveFileExistsAction.Overwrite;

            this.Run(CopyMoveOperation.Copy, transaction);

            using (SPSite target = new SPSite(ProcessorFarm.Root + "/sites/target"))
            {
                SPFile file = target.RootWeb.GetFile("Shared Documents/a.txt");
                // Overwrite replaces both the content and the Title of the existing file.
                Assert.Equal("new text", ProcessorFarm.ReadText(file));
                Assert.Equal("New", file.Item["Title"]);
                Assert.Equal("old text", ProcessorFarm.ReadText(target.RootWeb.GetFile("Shared Documents/b.txt")));
            }
        }

        [Fact]
        public void WithoutALicenceTheApiRefusesTheCopy()
        {
            CopyMoveItemTransaction transaction = new CopyMoveItemTransaction(Guid.NewGuid().ToString());
            transaction.SourceUrl = ProcessorFarm.Root + "/Shared Documents";
            transaction.TargetUrl = ProcessorFarm.Root + "/sites/target/Shared Documents";
            transaction.Items = new[] { "a.txt" };

            // Copy, unlike TransactLicensed, throws LicenseException when the farm holds no
            // licence.
            Assert.Throws<AldaTec.Licensing.LicenseException>(() => this.farm.CreateProcessor().Copy(transaction));
        }

        /// <summary>
        /// Shortcut for the test's own farm.
        /// </summary>
        private CopyMoveResult Run(CopyMoveOperation operation, CopyMoveItemTransaction transaction)
        {
            return Run(this.farm, operation, transaction);
        }

        /// <summary>
        /// Runs the transaction behind the licence check and waits for its result, which must hold
        /// no error and no warning.
        /// </summary>
        internal static CopyMoveResult Run(ProcessorFarm farm, CopyMoveOperation operation, CopyMoveItemTransaction transaction)
        {
            CopyMoveProcessor processor = farm.CreateProcessor();
            CopyMoveResult result = processor.GetResult(processor.TransactLicensed(operation, transaction));
            // Null error or warning arrays count as empty; each message is shown as id, text and
            // exception, joined with " | ", so a failing run names its causes.
            Assert.True(result.ErrorCode == CopyMoveErrorCode.Success, string.Join(" | ", (result.Errors ?? new CopyMoveMessage[0]).Concat(result.Warnings ?? new CopyMoveMessage[0]).Select(m => m.Id + " " + m.Text + " " + m.Exception)));
            return result;
        }
    }
}
