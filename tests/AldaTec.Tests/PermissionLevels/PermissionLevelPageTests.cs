using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using AldaTec.CopyMove;
using AldaTec.Host;
using AldaTec.Platform.Administration;
using AldaTec.Tests.Host;
using AldaTec.Tests.LegacyPages;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace AldaTec.Tests.PermissionLevels
{
    /// <summary>
    /// The platform's post installation job patches SharePoint's permission level pages in the hive
    /// the host deployed; the content web application then shows the CopyMove permissions on
    /// editrole.aspx and stores the ticked ones on the role definition.
    /// </summary>
    [Collection("SharePoint farm")]
    public class PermissionLevelPageTests : IDisposable
    {
        private const string EditRole = "/_layouts/15/editrole.aspx?role=";

        /// <summary>
        /// Each test instance gets its own temporary folder for the farm file; Dispose deletes it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "perm-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // A failed delete only leaves the folder behind and does not change the test result.
            try { Directory.Delete(this.folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void PatchedEditRolePageShowsTheCopyMovePermissionsAndStoresTheTickedOnesOnTheRole()
        {
            // Must be set before the farm is opened or created, so that the farm is kept in this
            // folder.
            Environment.SetEnvironmentVariable("SPFARM_FILE", Path.Combine(this.folder, "farm.dat"));
            int port = HostTests.FreePort();
            // Both ports are taken free so that this host does not clash with another one.
            HostSettings settings = HostSettings.Read(new[] { "--port", port.ToString(), "--admin-port", HostTests.FreePort().ToString() });
            HostFarm.OpenOrCreate(settings);
            // The deployment is expected to report no problems.
            Assert.Empty(Deployer.Deploy(settings));
            // The post installation job is executed at once instead of waiting for the timer; the
            // next line checks that it patched editrole.aspx in the hive.
            SPFarm.Local.TimerService.JobDefinitions.Single(j => j.Name == PostInstallJob.JobName).Execute(Guid.Empty);
            Assert.Contains("ControlId=\"BRIRERELPermissionLevel\"", File.ReadAllText(Path.Combine(settings.HiveFolder, "TEMPLATE", "LAYOUTS", "editrole.aspx")));
            CopyMoveSettings copyMoveSettings = CopyMoveSettings.Load(SPFarm.Local);
            // The switch is turned on before any page request, so that the CopyMove rows are shown
            // on editrole.aspx.
            copyMoveSettings.UsePermissionLevels = true;
            copyMoveSettings.Update();

            AppHost host = (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), "/", settings.SiteFolder(port));
            // Role names are escaped into the query; "Full Control" contains a space.
            Func<string, string> get = role => LegacyPageHost.Text(host.Process(LegacyPageHost.CreateRequest("GET", new Uri("http://localhost:" + port + EditRole + Uri.EscapeDataString(role)), null, null)));
            Action<string, Dictionary<string, string>> post = (role, values) =>
            {
                // Each post first GETs the page to take its hidden state fields, then overlays the
                // given values.
                Dictionary<string, string> form = LegacyPageHost.PostBackForm(get(role), values);
                byte[] body = System.Text.Encoding.UTF8.GetBytes(string.Join("&", form.Select(f => System.Web.HttpUtility.UrlEncode(f.Key) + "=" + System.Web.HttpUtility.UrlEncode(f.Value))));
                Assert.Equal(200, host.Process(LegacyPageHost.CreateRequest("POST", new Uri("http://localhost:" + port + EditRole + Uri.EscapeDataString(role)), "application/x-www-form-urlencoded", body)).Status);
            };
            string html = get("Contribute");
            Assert.Contains("CopyMove permissions", html);
            Assert.Contains("<input type=\"checkbox\" id=\"BRIRERELCopyMovePermission_Copy\" name=\"BRIRERELCopyMovePermission_Copy\" value=\"on\" />", html);

            // Both rows are posted as editable but only Copy is ticked, so Move is cleared and the
            // role keeps Copy alone.
            post("Contribute", new Dictionary<string, string>
            {
                { "BRIRERELCopyMovePermission_Copy", "on" },
                { "BRIRERELCopyMovePermissionEditable_Copy", "on" },
                { "BRIRERELCopyMovePermissionEditable_Move", "on" },
                { "BtnSubmit", "Submit" }
            });
            // Full Control's rows are shown read-only (their boxes are not posted): its bits stay.
            post("Full Control", new Dictionary<string, string> { { "BtnSubmit", "Submit" } });

            using (SPSite site = new SPSite("http://localhost:" + port + "/"))
            {
                // Masking with All leaves only the CopyMove bits, so SharePoint's own permissions
                // on the role do not enter the comparison.
                Assert.Equal(CopyMovePermissions.Copy, site.RootWeb.RoleDefinitions["Contribute"].BasePermissions & CopyMovePermissions.All);
                Assert.Equal(CopyMovePermissions.All, site.RootWeb.RoleDefinitions["Full Control"].BasePermissions & CopyMovePermissions.All);
            }
            Assert.Contains("name=\"BRIRERELCopyMovePermission_Copy\" value=\"on\" checked=\"checked\"", get("Contribute"));
        }
    }
}
