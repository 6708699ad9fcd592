/*
 * Schedules and runs a one-time farm timer job that inserts a delegate control into the
 * addrole.aspx and editrole.aspx layouts pages of both the 14 and 15 hives. The internal Start
 * first calls Stop, which passes JobName to BRIRERELTimerJob.Stop, and then registers a new
 * instance set to fire 30 seconds later. When the job runs, Execute calls
 * PatchDelegateControlToUseCustomPermissionLevels, which hands each page to PatchFile. PatchFile
 * leaves unchanged any page that already contains the marker text, so repeated runs do not insert
 * the block twice.
 */
namespace AldaTec.Platform.Administration
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;

    using AldaTec.Diagnostics;

    /// <summary>
    /// Performs post install steps as a timer job once after the main install job
    /// has finished and the farm is rolled back. This keeps the install job focussed 
    /// on web application scoped settings only, since optionally it might need to
    /// run in a special mode restricted to web application level only.
    /// </summary>
    public class PostInstallJob : BRIRERELTimerJob
    {
        #region Static fields

        /// <summary>
        /// Job name passed to the base constructor and to BRIRERELTimerJob.Stop, so scheduling and
        /// removal use the same name.
        /// </summary>
        public const string JobName = "BRIRERELPostInstall";

        #endregion

        #region Fields

        private ILog _log;

        #endregion

        #region Construction

        /// <summary>
        /// Parameterless constructor for rehydrating the persisted job; only the SPService overload
        /// sets the name and title.
        /// </summary>
        public PostInstallJob()
        {
        }

        public PostInstallJob(SPService service) : base(JobName, service, null, SPJobLockType.None)
        {
            Title = "SharePoint Products Platform - Post installation job";
        }

        #endregion

        #region Private properties

        /// <summary>
        /// The logger is created on first use, so a job rebuilt through the parameterless
        /// constructor still gets one.
        /// </summary>
        private ILog Log
        {
            get
            {
                return _log ?? (_log = LogManager.GetLogger());
            }
        }

        #endregion

        #region Overriden methods

        public override void Execute(Guid targetInstanceId)
        {
            base.Execute(targetInstanceId);

            try
            {
                Log.Info("Starting post installation job");
                PatchDelegateControlToUseCustomPermissionLevels();
                Log.Info("Completed post installation job");
            }
            catch (Exception ex)
            {
                // The full exception text is logged, and the exception is then rethrown so the
                // failure still reaches the timer service.
                Log.Error(ex.ToString());
                throw;
            }

        }

        #endregion

        #region Static private methods

        internal static void Start()
        {
            Start(SPFarm.Local.TimerService);
        }

        internal static void Stop()
        {
            Stop(SPFarm.Local.TimerService);
        }

        private static void Start(SPService farm)
        {
            // Stop runs first with the same service, so activating again goes through the removal
            // path before a new instance is registered.
            Stop(farm);

            // hooking the job for the current time+30 seconds 
            BRIRERELTimerJob job = new PostInstallJob(farm);
            // SPOneTimeSchedule gives a single run. Now plus 30 seconds delays that run briefly
            // after activation, and Update saves the job to the configuration store.
            job.Schedule = new SPOneTimeSchedule(DateTime.Now.AddSeconds(30));
            job.Update();
        }

        private static void Stop(SPService farm)
        {
            BRIRERELTimerJob.Stop(farm, JobName);
        }

        #endregion

        #region Private methods

        private void PatchDelegateControlToUseCustomPermissionLevels()
        {
            DateTime now = DateTime.Now;
            // The inserted block includes the marker text BRIRERELPermissionLevel, which PatchFile uses
            // to skip files already patched.
            string customControlMarkerAddRole = string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                Environment.NewLine + "<!-- {0}: Inserted by aldatec_platform.wsp -->" + Environment.NewLine + "<SharePoint:DelegateControl runat=\"server\" ControlId=\"BRIRERELPermissionLevel\" AllowMultipleControls=\"true\" />" + Environment.NewLine + Environment.NewLine,
                now.Date.ToShortDateString());

            // GetVersionedGenericSetupPath with 14 and then 15 resolves the same relative path in
            // each hive, so both copies of each page get the identical block ahead of the
            // CusValRightsSelected validator tag.
            string pathToAddRole = SPUtility.GetVersionedGenericSetupPath(@"TEMPLATE\LAYOUTS\addrole.aspx", 14);
            string pathToEditRole = SPUtility.GetVersionedGenericSetupPath(@"TEMPLATE\LAYOUTS\editrole.aspx", 14);

            PatchFile(pathToAddRole, "BRIRERELPermissionLevel", @"<wssawc:InputFormCustomValidator id=""CusValRightsSelected""", customControlMarkerAddRole);
            PatchFile(pathToEditRole, "BRIRERELPermissionLevel", @"<wssawc:InputFormCustomValidator id=""CusValRightsSelected""", customControlMarkerAddRole);

            pathToAddRole = SPUtility.GetVersionedGenericSetupPath(@"TEMPLATE\LAYOUTS\addrole.aspx", 15);
            pathToEditRole = SPUtility.GetVersionedGenericSetupPath(@"TEMPLATE\LAYOUTS\editrole.aspx", 15);
			
			PatchFile(pathToAddRole, "BRIRERELPermissionLevel", @"<wssawc:InputFormCustomValidator id=""CusValRightsSelected""", customControlMarkerAddRole);
			PatchFile(pathToEditRole, "BRIRERELPermissionLevel", @"<wssawc:InputFormCustomValidator id=""CusValRightsSelected""", customControlMarkerAddRole);
        }

        [SuppressMessage("SPCAF.Rules.SupportabilityGroup", "SPC030207:DoNotWriteToFileSystem", Justification = "By design - required to insert a SharePoint delegate control into the pages addrole.aspx and editrole.aspx. CopyMove needs this to display custom permission levels. Will soon move this to a JavaScript based solution to avoid patching any files.")]
        private void PatchFile(string filePath, string marker, string id, string block)
        {
            Log.Debug("Detecting patch level of file '{0}'", filePath);

            // A read-only page is made writable for the write below; the original attributes are
            // restored at the end.
            FileAttributes fileAttributes = File.GetAttributes(filePath);
            if ((fileAttributes & System.IO.FileAttributes.ReadOnly) > 0)
            {
                FileAttributes newFileAttributes = fileAttributes & ~System.IO.FileAttributes.ReadOnly;
                File.SetAttributes(filePath, newFileAttributes);
            }

            string pageText = File.ReadAllText(filePath);
            // Both searches ignore case. If the anchor tag is absent, or is found only at position
            // 0, the file is left as it is.
            if (pageText.IndexOf(marker, StringComparison.OrdinalIgnoreCase) == -1)
            {
                int index = pageText.IndexOf(id, StringComparison.OrdinalIgnoreCase);
                if (index > 0)
                {
					Log.Debug("Patching file '{0}'", filePath);

                    // Example: with the anchor at index 500, characters 0 to 499 are kept, the
                    // block follows, and then the text from index 500 on, so the block sits
                    // directly before the anchor tag.
                    string patchedPageText = pageText.Substring(0, index);
                    patchedPageText += block;
                    patchedPageText += pageText.Substring(index);

                    File.WriteAllText(filePath, patchedPageText);
                }
            }

            // This tests the attributes read before the change, so only a file that started
            // read-only is set back to them.
            if ((fileAttributes & System.IO.FileAttributes.ReadOnly) > 0)
            {
                File.SetAttributes(filePath, fileAttributes);
            }
        }

        #endregion
    }
}
