/*
 * Tests of NewFileDialog's copy of a single document. The first builds the transaction directly
 * and runs it through ProcessorTests.Run on a fresh ProcessorFarm. That transaction gives a new
 * file name in its target URL, a Title override and a content type mapping to a Contract type
 * created in the target library. The second test serves the dialog through a host whose
 * application is NewFileAppHost, stores the copy transaction there and checks the rendered name,
 * extension and content type option. It then checks that both the page and a Continue post show
 * the licence refusal and leave Archive empty.
 */
using System;
using AldaTec.CopyMove;
using AldaTec.Tests.LegacyPages;
using AldaTec.Tests.CopyMove;
using Microsoft.SharePoint;
using Xunit;

namespace AldaTec.Tests.CopyMoveUI
{
    /// <summary>
    /// NewFileDialog's copy of one document with a new name, content type and metadata, run by the
    /// processor behind its licence check as the dialog hands it on.
    /// </summary>
    [Collection("SharePoint farm")]
    public class NewFileTests : IDisposable
    {
        /// <summary>
        /// The field initializer creates a new farm for each test instance, and Dispose releases
        /// it.
        /// </summary>
        private readonly ProcessorFarm farm = new ProcessorFarm();

        public void Dispose()
        {
            this.farm.Dispose();
        }

        [Fact]
        public void TheDocumentArrivesWithTheNewNameContentTypeAndValues()
        {
            string sourceType;
            using (SPSite site = new SPSite(ProcessorFarm.Root + "/"))
            {
                // AddDocument is called with the title "Old title" and the content "text"; the
                // ReadText assertion later checks that content.
                ProcessorFarm.AddDocument(site.RootWeb, "Shared Documents", "a.txt", "Old title", "text");
                // The source item's content type id is read so that the mapping below can name it.
                sourceType = site.RootWeb.GetFile("Shared Documents/a.txt").Item.ContentTypeId.ToString();
            }

            string contractType;
            using (SPSite target = new SPSite(ProcessorFarm.Root + "/sites/target"))
            {
                SPList library = target.RootWeb.Lists["Documents"];
                // Content types are enabled on the library before the new Contract type is added
                // to it.
                library.ContentTypesEnabled = true;
                library.Update();
                // Contract derives from the built-in Document type; the id of the type added to
                // the library is the one that is kept.
                SPContentType contract = library.ContentTypes.Add(new SPContentType(target.RootWeb.AvailableContentTypes[SPBuiltInContentTypeId.Document], library.ContentTypes, "Contract"));
                contractType = contract.Id.ToString();
            }

            CopyMoveItemTransaction transaction = new CopyMoveItemTransaction(Guid.NewGuid().ToString());
            transaction.SourceUrl = ProcessorFarm.Root + "/Shared Documents/a.txt";
            // The target URL ends in b.txt, so the copy arrives under a new name.
            transaction.TargetUrl = ProcessorFarm.Root + "/sites/target/Shared Documents/b.txt";
            // Overrides take the form Field=Value.
            transaction.OverrideFieldValues = new[] { "Title=New title" };
            transaction.EnforceRequiredFieldValues = false;
            // A mapping pairs the source content type id and the target content type id, joined by
            // a colon.
            transaction.ContentTypeMappings = new[] { sourceType + ":" + contractType };

            ProcessorTests.Run(this.farm, CopyMoveOperation.Copy, transaction);

            using (SPSite target = new SPSite(ProcessorFarm.Root + "/sites/target"))
            {
                SPFile file = target.RootWeb.GetFile("Shared Documents/b.txt");
                Assert.True(file.Exists);
                // No file under the source name may appear at the target; the copy exists only as
                // b.txt.
                Assert.False(target.RootWeb.GetFile("Shared Documents/a.txt").Exists);
                Assert.Equal("text", ProcessorFarm.ReadText(file));
                Assert.Equal("New title", file.Item["Title"]);
                // This shows the mapping was applied instead of the source document's content type
                // being kept.
                Assert.Equal(contractType, file.Item.ContentTypeId.ToString());
            }
        }

        [Fact]
        public void TheDialogShowsTheDocumentsNameAndTheTargetsContentTypesAndCopiesNothingWithoutALicence()
        {
            // Passing NewFileAppHost makes the host run that application class, so its StoreCopy
            // can be reached through host.Application.
            using (LegacyPageHost host = new LegacyPageHost(typeof(NewFileAppHost)))
            {
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    ProcessorFarm.AddDocument(site.RootWeb, "Shared Documents", "Report.final.txt", "Report", "report");
                    site.RootWeb.Lists.Add("Archive", string.Empty, SPListTemplateType.DocumentLibrary);
                }

                // The target URL ends with a slash, naming the Archive library's folder and no
                // file.
                string id = ((NewFileAppHost)host.Application).StoreCopy(LegacyPageHost.Url + "Shared Documents/Report.final.txt", LegacyPageHost.Url + "Archive/");
                string html = LegacyPageHost.Text(host.Get("/_layouts/15/brirerel/NewFileDialog.aspx?TID=" + id));

                // The name is split at its last dot: "Report.final.txt" is shown as the name
                // "Report.final" plus the extension ".txt".
                Assert.Contains("value=\"Report.final\"", html);
                Assert.Contains(">.txt<", html);
                // The Document option comes from the content types of the Archive library.
                Assert.Contains(">Document</option>", html);
                // The licence refusal already appears on the first GET, before anything is posted.
                Assert.Contains("The license is not valid.", html);

                string posted = LegacyPageHost.Text(host.Post("/_layouts/15/brirerel/NewFileDialog.aspx?TID=" + id, LegacyPageHost.PostBackForm(html, new System.Collections.Generic.Dictionary<string, string>
                {
                    { "FileName", "Renamed" }, { "ContinueButton", "Continue" }
                })));
                Assert.Contains("The license is not valid.", posted);
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    // An ItemCount of 0 shows that the rename post did not write into Archive.
                    Assert.Equal(0, site.RootWeb.Lists["Archive"].ItemCount);
                }
            }
        }
    }
}
