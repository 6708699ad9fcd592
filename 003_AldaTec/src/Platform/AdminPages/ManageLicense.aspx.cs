/*
 * Central-administration page whose Reset button reverts the farm to the free license. A
 * LicenseException from that step is logged rather than shown, and cancelling always goes to the
 * site root.
 */
namespace AldaTec.Platform.AdminPages
{
    using System;
    using System.Web.UI.WebControls;
    using AldaTec.Diagnostics;
    using Licensing;

    public class ManageLicensePage : BRIRERELGlobalAdminPageBase
    {
        #region Private fields

        private readonly ILog _logger = LogManager.GetLogger();

        protected Button ResetButton;

        #endregion

        #region Construction

        public ManageLicensePage()
        {
        }

        #endregion

        #region Overriden members

        public override string PageToRedirectOnCancel
        {
            get
            {
                return "/";
            }
        }

        #endregion

        #region Overriden methods

        protected override void OnInit(EventArgs e)
        {
            // The base call raises Init first, so the inherited handler initializes the platform
            // before the button handler is wired.
            base.OnInit(e);

            PreRender += new EventHandler(PagePreRender);
            ResetButton.Click += new EventHandler(Reset);
        }

        #endregion

        private void PagePreRender(object sender, EventArgs e)
        {
            ResetButton.Visible = true;
        }

        private void Reset(object sender, EventArgs e)
        {
            try
            {
                BRIRERELLicense.RevertToFreeLicense();
            }
            catch (LicenseException ex)
            {
                // The page stays where it is, and the user gets no message about the exception.
                _logger.Error(ex.Message, ex);
            }
        }
    }
}
