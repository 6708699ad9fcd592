/*
 * Exports the Docs library of a DeploymentFarm into the package folder, then parses Manifest.xml
 * back into the model to check what was written. Version content files are read through paths that
 * the manifest gives relative to the package folder. One test checks folders, files, versions,
 * field values and users. One stores a property holding a character beyond the basic plane and
 * checks that it comes back unchanged. One asks for a list that does not exist and expects the
 * engine's exception.
 */
using System;
using System.IO;
using System.Linq;
using AldaTec.Platform.Deployment;
using AldaTec.Platform.Deployment.Model;
using Microsoft.SharePoint;
using Xunit;

namespace AldaTec.Tests.Deployment
{
    /// <summary>The engine's export of a list to a package folder, and its check of the exported URL.</summary>
    [Collection("SharePoint farm")]
    public class ExportTests : IDisposable
    {
        private readonly DeploymentFarm farm = new DeploymentFarm();

        public void Dispose()
        {
            this.farm.Dispose();
        }

        [Fact]
        public void ExportOfAListWritesAManifestWithItsFolderFilesVersionsAndFieldValues()
        {
            int reviewer = this.farm.CreateSourceLibrary();
            // FileLocation is the folder that receives Manifest.xml and the content files. The
            // list is named by its path "/Docs" under the web application URL.
            var settings = new BRIRERELExportSettings { FileLocation = this.farm.Package, WebApplicationUrl = DeploymentFarm.Url };
            settings.ExportObjects.Add(BRIRERELObjectType.List, "/Docs");

            // Run must report success before the manifest is read.
            Assert.True(new BRIRERELExport(settings).Run());

            BRIRERELDeploymentManifest manifest = BRIRERELDeploymentManifest.Create(File.ReadAllText(Path.Combine(this.farm.Package, "Manifest.xml")));
            // Single throws unless exactly one list titled Docs was exported.
            BRIRERELListElement list = manifest.Sites[0].Webs[0].Lists.Cast<BRIRERELListElement>().Single(l => l.Title == "Docs");
            // The suffix is compared ordinally, so the test does not depend on what prefix the
            // manifest puts before the URL.
            Assert.Contains(manifest.Sites[0].Webs[0].Folders.Cast<BRIRERELFolderElement>(), f => f.Url.EndsWith("Docs/Reports", StringComparison.Ordinal));
            BRIRERELFileElement fileA = manifest.Sites[0].Webs[0].Files.Cast<BRIRERELFileElement>().Single(f => f.Url.EndsWith("Reports/a.txt", StringComparison.Ordinal));
            // added (1.0), metadata set (2.0), new content (3.0)
            Assert.Equal(3, fileA.Versions.Count);
            // Version 0 holds the first upload, "alpha 1". Version 2 holds the content written by
            // SaveBinary, "alpha 2".
            Assert.Equal("alpha 1", File.ReadAllText(Path.Combine(this.farm.Package, fileA.Versions[0].Content)));
            Assert.Equal("alpha 2", File.ReadAllText(Path.Combine(this.farm.Package, fileA.Versions[2].Content)));
            // The last item version carries the final field values.
            BRIRERELListItemVersionElement last = fileA.Item.Versions[fileA.Item.Versions.Count - 1];
            Assert.Equal("Finance", last.Fields["Category"].ValueStr);
            // Contains rather than Equal, since a user field value holds the user's id together
            // with their name.
            Assert.Contains(reviewer.ToString(), last.Fields["Reviewer"].ValueStr);
            // The reviewer must also appear among the users exported for the site collection.
            Assert.True(manifest.Sites[0].Users.Contains(reviewer));
        }

        [Fact]
        public void ExportKeepsCharactersBeyondTheBasicPlaneInPropertyValues()
        {
            this.farm.CreateSourceLibrary();
            using (var site = new SPSite(DeploymentFarm.Url + "/"))
            using (SPWeb web = site.OpenWeb())
            {
                SPListItem item = web.GetFile("Docs/Reports/a.txt").Item;
                // U+1F4C8 lies outside the basic plane, so the .NET string holds it as a surrogate
                // pair that the manifest must round-trip.
                item.Properties["Motto"] = "Up \U0001F4C8";
                // SystemUpdate(false) saves the property without adding a new version.
                item.SystemUpdate(false);
            }
            var settings = new BRIRERELExportSettings { FileLocation = this.farm.Package, WebApplicationUrl = DeploymentFarm.Url };
            settings.ExportObjects.Add(BRIRERELObjectType.List, "/Docs");

            Assert.True(new BRIRERELExport(settings).Run());

            BRIRERELDeploymentManifest manifest = BRIRERELDeploymentManifest.Create(File.ReadAllText(Path.Combine(this.farm.Package, "Manifest.xml")));
            BRIRERELFileElement fileA = manifest.Sites[0].Webs[0].Files.Cast<BRIRERELFileElement>().Single(f => f.Url.EndsWith("Reports/a.txt", StringComparison.Ordinal));
            Assert.Equal("Up \U0001F4C8", fileA.Item.Properties.Cast<BRIRERELPropertyElement>().Single(p => p.Name == "Motto").ValueStr);
        }

        [Fact]
        public void ExportOfAListThatDoesNotExistFailsWithTheExportException()
        {
            this.farm.CreateSourceLibrary();
            var settings = new BRIRERELExportSettings { FileLocation = this.farm.Package, WebApplicationUrl = DeploymentFarm.Url };
            settings.ExportObjects.Add(BRIRERELObjectType.List, "/NoSuchList");

            // A missing list makes Run throw rather than return false.
            Assert.Throws<BRIRERELExportException>(() => new BRIRERELExport(settings).Run());
        }
    }
}
