/*
 * Stands up a bare farm, one web application and a root site collection in a fresh temporary
 * folder for each test. It then checks how CopyMoveSettings loaded from the farm relate to those
 * loaded from a site collection. Site settings are saved as CopyMoveSettings.xml in the root web.
 * MaxTransactionItemCount and TemporaryFilesLocation still come back with the farm's values even
 * when the site set its own. The folder is deleted after each test.
 */
using System;
using System.IO;
using AldaTec.CopyMove;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace AldaTec.Tests.CopyMove
{
    /// <summary>
    /// CopyMove's settings where the product keeps them in a farm: the farm's persisted object and the
    /// site collection's settings file, with the farm-only values always taken from the farm.
    /// </summary>
    [Collection("SharePoint farm")]
    public class SettingsTests : IDisposable
    {
        private readonly string folder;

        public SettingsTests()
        {
            this.folder = Path.Combine(Path.GetTempPath(), "cmcore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.folder);
            // The farm persists to farm.bin inside the per-test folder, so each test starts from
            // an empty farm.
            SPFarm.Create(Path.Combine(this.folder, "farm.bin"));
            SPWebApplication app = SPWebApplication.Create(SPWebService.ContentService, "Content",
                new Uri("http://localhost:8080/"), Path.Combine(this.folder, "web"));
            app.Sites.Add("/", "Team Site", "", 1033, "STS#0", "SHAREPOINT\\system", "System Account", "");
        }

        public void Dispose()
        {
            // IOException is swallowed, so a file still held open does not fail a test that
            // otherwise passed.
            try { Directory.Delete(this.folder, true); } catch (IOException) { }
        }

        [Fact]
        public void SiteSettingsLiveInTheRootWebFileAndTakeTheFarmOnlyValuesFromTheFarm()
        {
            CopyMoveSettings farm = CopyMoveSettings.Load(SPFarm.Local);
            farm.TemporaryFilesLocation = Path.Combine(this.folder, "temp");
            farm.MaxTransactionItemCount = 500;
            farm.Update();

            using (SPSite site = new SPSite("http://localhost:8080/"))
            {
                CopyMoveSettings siteSettings = CopyMoveSettings.Load(site);
                siteSettings.UseRecycleBin = false;
                // Set to 7 here, yet after a reload the farm's 500 wins, and the farm itself still
                // reads 500 at the end, so the site's Update did not write through to the farm.
                siteSettings.MaxTransactionItemCount = 7;
                siteSettings.Update();

                Assert.True(site.RootWeb.GetFile("CopyMoveSettings.xml").Exists);
            }

            // A new SPSite makes Load read the stored settings again instead of reusing the object
            // above.
            using (SPSite site = new SPSite("http://localhost:8080/"))
            {
                CopyMoveSettings loaded = CopyMoveSettings.Load(site);

                Assert.False(loaded.UseRecycleBin);
                Assert.Equal(500, loaded.MaxTransactionItemCount);
                Assert.Equal(Path.Combine(this.folder, "temp"), loaded.TemporaryFilesLocation);
            }

            Assert.Equal(500, CopyMoveSettings.Load(SPFarm.Local).MaxTransactionItemCount);
        }
    }
}
