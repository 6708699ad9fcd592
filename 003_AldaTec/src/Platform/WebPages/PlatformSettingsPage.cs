/*
 * Central admin page for the detailed-logging setting. On first load it shows the AldaTec trace
 * log folder and sets the checkbox from the stored settings. On OK it saves the checkbox value,
 * updates the local farm object and redirects to the operations page. BRIRERELApplication watches
 * that farm object through SPFarm.ObjectChanged to reset its trace log level.
 */
using System;
using System.IO;
using System.Threading;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using AldaTec.Diagnostics;
using AldaTec.Platform.Configuration;

namespace AldaTec.Platform.WebPages
{
    public class PlatformSettingsPage : BRIRERELGlobalAdminPageBase
    {
        private static readonly ILog Logger = LogManager.GetLogger("PlatformSettingsPage");

        protected EncodedLiteral traceLogPathLiteral;
        protected CheckBox enableDetailedLoggingCheckBox;
        protected Button buttonOk;

        public PlatformSettingsPage()
        {
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.Load += new EventHandler(Page_Load);
        }

        private void Page_Load(object sender, EventArgs e)
        {
            buttonOk.Click += new EventHandler(buttonOk_Click);

            // Only on first load, so a postback keeps the checkbox state the user just set.
            if (!this.Page.IsPostBack)
            {
                Initialize();
            }
        }

        private void buttonOk_Click(object sender, EventArgs e)
        {
            if (this.Page.IsValid)
            {
                // Create new settings
                PlatformSettings settings = PlatformSettings.Load();
                settings.EnabledDetailedLogging = enableDetailedLoggingCheckBox.Checked;

                // Apply to local store
                settings.Update();

                try
                {
                    // Force propogation to farm object
                    Thread.Sleep(250);
                    SPFarm.Local.Update();

                }
                catch (Exception ex)
                {
                    Logger.Warn(ex.Message, ex);
                }

                base.Response.Redirect("/_admin/operations.aspx");
            }
        }

        private void Initialize()
        {
            string logLocation = SPDiagnosticsService.Local.LogLocation;
            logLocation = Path.Combine(logLocation, "AldaTec");

            traceLogPathLiteral.Text = string.Format(Strings.PlatformSettingsPage_TraceInformationSection_LogPath_Template, logLocation);

            PlatformSettings settings = PlatformSettings.Load();
            enableDetailedLoggingCheckBox.Checked = settings.EnabledDetailedLogging;
        }
    }
}
