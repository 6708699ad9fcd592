using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using AldaTec.Platform.Deployment;
using Microsoft.SharePoint;
using Xunit;

namespace AldaTec.Tests.Deployment
{
    /// <summary>The engine's import of a package it exported, into another site collection.</summary>
    [Collection("SharePoint farm")]
    public class ImportTests : IDisposable
    {
        private readonly DeploymentFarm farm = new DeploymentFarm();

        public void Dispose()
        {
            this.farm.Dispose();
        }

        /// <summary>Exports the object into the package, lets editManifest change the manifest's text and imports the package with "/" mapped to the site collection "/sites/target".</summary>
        private void ExportAndImportIntoTarget(BRIRERELExportObject exported, string importedFolder = null, Func<string, string> editManifest = null)
        {
            var export = new BRIRERELExportSettings { FileLocation = this.farm.Package, WebApplicationUrl = DeploymentFarm.Url };
            export.ExportObjects.Add(exported);
            Assert.True(new BRIRERELExport(export).Run());
            if (editManifest != null)
            {
                string manifest = Path.Combine(this.farm.Package, "Manifest.xml");
                // The edit runs after the export and before the import, so a test can add elements
                // to the manifest before the import reads it.
                File.WriteAllText(manifest, editManifest(File.ReadAllText(manifest)));
            }

            Assert.True(this.ImportIntoTarget(importedFolder));
        }

        private bool ImportIntoTarget(string importedFolder = null, bool addExistingFilesAsNewVersion = false)
        {
            // AddExistingFilesAsNewVersion defaults to false, and only the failed-import test
            // turns it on.
            var settings = new BRIRERELImportSettings { FileLocation = this.farm.Package, WebApplicationUrl = DeploymentFarm.Url, AddExistingFilesAsNewVersion = addExistingFilesAsNewVersion };
            settings.UrlMappings.Add("/**", "/sites/target/**");
            if (importedFolder != null) settings.ImportObjects.Add(BRIRERELObjectType.Folder, importedFolder);
            return new BRIRERELImport(settings).Run();
        }

        [Fact]
        public void ImportOfAnExportedListRecreatesItsFolderFilesBytesFieldValuesAndVersions()
        {
            this.farm.CreateSourceLibrary();
            this.ExportAndImportIntoTarget(new BRIRERELExportObject(BRIRERELObjectType.List, "/Docs"));

            using (var site = new SPSite(DeploymentFarm.Url + "/sites/target"))
            using (SPWeb web = site.OpenWeb())
            {
                SPList list = web.GetList("/sites/target/Docs");
                Assert.True(web.GetFolder("/sites/target/Docs/Reports").Exists);
                SPFile file = web.GetFile("/sites/target/Docs/Reports/a.txt");
                // The current bytes come from the second save in AddFile and the first version
                // from its initial add, so both versions must have been carried over.
                Assert.Equal("alpha 2", Encoding.UTF8.GetString(file.OpenBinary()));
                Assert.Equal("alpha 1", Encoding.UTF8.GetString(file.Versions[0].OpenBinary()));
                Assert.Equal("Finance", file.Item["Category"]);
                // The user value is resolved again in the target web and compared by login name,
                // not by the id stored in the field.
                Assert.Equal("CONTOSO\\reviewer", new SPFieldUserValue(web, file.Item["Reviewer"].ToString()).User.LoginName);
                // Three items are expected: the Reports folder and its two files, since a folder
                // counts as an item in a document library.
                Assert.Equal(3, list.ItemCount);
            }
        }

        [Fact]
        public void ImportOfAListKeepsTheOneBoundOfANumberField()
        {
            this.farm.CreateSourceLibrary();
            using (var site = new SPSite(DeploymentFarm.Url + "/"))
            using (SPWeb web = site.OpenWeb())
            {
                SPList docs = web.GetList("/Docs");
                // Fields.Add returns the internal name, which is looked up again so the field can
                // be cast and its bound set.
                var size = (SPFieldNumber)docs.Fields.GetFieldByInternalName(docs.Fields.Add("Size", SPFieldType.Number, false));
                size.MinimumValue = 5;
                size.Update();
            }

            this.ExportAndImportIntoTarget(new BRIRERELExportObject(BRIRERELObjectType.List, "/Docs"));

            using (var site = new SPSite(DeploymentFarm.Url + "/sites/target"))
            using (SPWeb web = site.OpenWeb())
            {
                var size = (SPFieldNumber)web.GetList("/sites/target/Docs").Fields.GetFieldByInternalName("Size");
                // Only the minimum was set, so the import must leave the maximum at
                // double.MaxValue.
                Assert.Equal(5, size.MinimumValue);
                Assert.Equal(double.MaxValue, size.MaximumValue);
            }
        }

        [Fact]
        public void AFailedImportOfAFileAsANewVersionKeepsTheFileThatWasThere()
        {
            this.farm.CreateSourceLibrary();
            this.ExportAndImportIntoTarget(new BRIRERELExportObject(BRIRERELObjectType.List, "/Docs"));
            // Deleting every package file except the manifest leaves a package that lists the
            // files but has no content for them, so the next import must fail partway.
            foreach (string content in Directory.GetFiles(this.farm.Package).Where(f => Path.GetFileName(f) != "Manifest.xml"))
            {
                File.Delete(content);
            }

            // The first import already placed the files, so this second run meets existing files
            // and tries to add them as new versions.
            Assert.ThrowsAny<Exception>(() => this.ImportIntoTarget(addExistingFilesAsNewVersion: true));

            using (var site = new SPSite(DeploymentFarm.Url + "/sites/target"))
            using (SPWeb web = site.OpenWeb())
            {
                // The failed attempt must not have replaced or emptied the file, so its content is
                // still the second version's bytes.
                Assert.Equal("alpha 2", Encoding.UTF8.GetString(web.GetFile("/sites/target/Docs/Reports/a.txt").OpenBinary()));
            }
        }

        [Fact]
        public void ImportOfOneFolderLeavesOutASiblingFolderWhoseNameStartsWithItsName()
        {
            this.farm.CreateSourceLibrary();
            using (var site = new SPSite(DeploymentFarm.Url + "/"))
            using (SPWeb web = site.OpenWeb())
            {
                // Reports2 starts with the name "Reports", so matching "/Docs/Reports" by string
                // prefix alone would pull this sibling in too.
                web.GetFolder("/Docs").SubFolders.Add("Reports2").Files.Add("c.txt", Encoding.UTF8.GetBytes("gamma"));
            }

            this.ExportAndImportIntoTarget(new BRIRERELExportObject(BRIRERELObjectType.List, "/Docs"), "/Docs/Reports");

            using (var site = new SPSite(DeploymentFarm.Url + "/sites/target"))
            using (SPWeb web = site.OpenWeb())
            {
                Assert.True(web.GetFile("/sites/target/Docs/Reports/a.txt").Exists);
                Assert.False(web.GetFile("/sites/target/Docs/Reports2/c.txt").Exists);
            }
        }

        [Fact]
        public void ExportAndImportOfOneListItemCarryItsValuesAndVersionsIntoTheTargetList()
        {
            Guid itemId, listId;
            using (var site = new SPSite(DeploymentFarm.Url + "/"))
            using (SPWeb web = site.OpenWeb())
            {
                SPList list = DeploymentFarm.CreateNotesList(web);
                SPListItem item = list.AddItem();
                item["Title"] = "First";
                item["Category"] = "Draft";
                item.Update();
                item["Category"] = "Final";
                item.Update();
                // A second, empty item stays in the source list, so Single() below proves that
                // only the exported item was imported.
                list.AddItem().Update();
                itemId = item.UniqueId;
                listId = list.ID;
            }

            using (var site = new SPSite(DeploymentFarm.Url + "/sites/target"))
            using (SPWeb web = site.OpenWeb())
            {
                // The target list is created beforehand because only the item, not its list, is
                // exported.
                DeploymentFarm.CreateNotesList(web);
            }

            // Id and ParentId name the item and its list by their unique ids.
            this.ExportAndImportIntoTarget(new BRIRERELExportObject(BRIRERELObjectType.ListItem, "/Lists/Notes") { Id = itemId, ParentId = listId });

            using (var site = new SPSite(DeploymentFarm.Url + "/sites/target"))
            using (SPWeb web = site.OpenWeb())
            {
                SPList list = web.GetList("/sites/target/Lists/Notes");
                SPListItem imported = list.Items.Cast<SPListItem>().Single();
                Assert.Equal("First", imported["Title"]);
                Assert.Equal("Final", imported["Category"]);
                // SharePoint orders Versions newest first, so the last entry is the oldest
                // version, which still holds Draft.
                Assert.Equal("Draft", imported.Versions[imported.Versions.Count - 1]["Category"]);
            }
        }

        [Fact]
        public void ImportOfAListItemFindsTheTargetItemByAPrimaryFieldValueWithAQuote()
        {
            Guid itemId, listId;
            using (var site = new SPSite(DeploymentFarm.Url + "/"))
            using (SPWeb web = site.OpenWeb())
            {
                SPList list = DeploymentFarm.CreateNotesList(web);
                SPListItem item = list.AddItem();
                item["Title"] = "O'Brien";
                item.Update();
                itemId = item.UniqueId;
                listId = list.ID;
            }

            using (var site = new SPSite(DeploymentFarm.Url + "/sites/target"))
            using (SPWeb web = site.OpenWeb())
            {
                // The target already holds an item with the same Title, so a lookup by the primary
                // field must find that item rather than add a second one.
                SPListItem existing = DeploymentFarm.CreateNotesList(web).AddItem();
                existing["Title"] = "O'Brien";
                existing.Update();
            }

            this.ExportAndImportIntoTarget(
                new BRIRERELExportObject(BRIRERELObjectType.ListItem, "/Lists/Notes") { Id = itemId, ParentId = listId },
                editManifest: text => Regex.Replace(text, "<List [^>]*>", m => m.Value + "<PrimaryField xmlns=\"http://www.aldatec.com/platform/deployment\">Title</PrimaryField>"));

            using (var site = new SPSite(DeploymentFarm.Url + "/sites/target"))
            using (SPWeb web = site.OpenWeb())
            {
                // Single() fails if the apostrophe broke the lookup and the import added a second
                // item.
                Assert.Equal("O'Brien", web.GetList("/sites/target/Lists/Notes").Items.Cast<SPListItem>().Single()["Title"]);
            }
        }
    }
}
