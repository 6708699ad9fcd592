using System;
using System.IO;
using System.Linq;
using System.Text;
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

        [Fact]
        public void ImportOfAnExportedListRecreatesItsFolderFilesBytesFieldValuesAndVersions()
        {
            this.farm.CreateSourceLibrary();
            var export = new BRIRERELExportSettings { FileLocation = this.farm.Package, WebApplicationUrl = DeploymentFarm.Url };
            export.ExportObjects.Add(BRIRERELObjectType.List, "/Docs");
            Assert.True(new BRIRERELExport(export).Run());

            var settings = new BRIRERELImportSettings { FileLocation = this.farm.Package, WebApplicationUrl = DeploymentFarm.Url };
            settings.UrlMappings.Add("/**", "/sites/target/**");
            Assert.True(new BRIRERELImport(settings).Run());

            using (var site = new SPSite(DeploymentFarm.Url + "/sites/target"))
            using (SPWeb web = site.OpenWeb())
            {
                SPList list = web.GetList("/sites/target/Docs");
                Assert.True(web.GetFolder("/sites/target/Docs/Reports").Exists);
                SPFile file = web.GetFile("/sites/target/Docs/Reports/a.txt");
                Assert.Equal("alpha 2", Encoding.UTF8.GetString(file.OpenBinary()));
                Assert.Equal("alpha 1", Encoding.UTF8.GetString(file.Versions[0].OpenBinary()));
                Assert.Equal("Finance", file.Item["Category"]);
                Assert.Equal("CONTOSO\\reviewer", new SPFieldUserValue(web, file.Item["Reviewer"].ToString()).User.LoginName);
                Assert.Equal(3, list.ItemCount);
            }
        }
    }
}
