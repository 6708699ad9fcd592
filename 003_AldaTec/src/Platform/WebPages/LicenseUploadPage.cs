/*
 * Admin page that stores a license given either as an uploaded file or as pasted text. On OK the
 * file is used when present. Empty input sets a form error; otherwise the text is validated and
 * stored, and the user is redirected to LicenseInfo.aspx.
 */
using System;
using System.IO;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebControls;
using AldaTec.Licensing;

namespace AldaTec.Platform.WebPages
{
    public class LicenseUploadPage : BRIRERELGlobalAdminPageBase
    {
        protected FileUpload licenseFileUpload;
        protected InputFormTextBox licenseFileText;
        protected WebControls.InputFormError formError;
        protected Button buttonOk;

        public LicenseUploadPage()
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
        }

        protected void buttonOk_Click(object sender, EventArgs e)
        {
            try
            {
                string licenseText;

                if (licenseFileUpload.HasFile)
                {
                    // The uploaded stream is read whole as text by a StreamReader with its default
                    // encoding detection.
                    using (StreamReader reader = new StreamReader(licenseFileUpload.FileContent))
                    {
                        licenseText = reader.ReadToEnd();
                    }
                }
                else
                {
                    licenseText = licenseFileText.Text;
                }

                if (string.IsNullOrEmpty(licenseText))
                {
                    formError.ErrorMessage = Strings.LicenseUpload_RequiredLicenseFieldError;
                    return;
                }

                // Validation runs before StoreLicense, so text that fails with a LicenseException
                // is never stored; its message is shown on the form instead.
                ApplicationLicense.Validate(licenseText);

                BRIRERELLicense.StoreLicense(licenseText);
                this.Page.Response.Redirect("LicenseInfo.aspx");
            }
            catch (LicenseException le)
            {
                formError.ErrorMessage = le.Message;
            }
        }
    }
}
