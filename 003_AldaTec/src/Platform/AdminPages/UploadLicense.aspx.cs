/*
 * Accepts a license either as an uploaded file or as pasted text, validates it, stores it and
 * returns to ManageLicense.aspx. Problems surface through the FormError control instead of an
 * exception page.
 */
namespace AldaTec.Platform.AdminPages
{
    using System;
    using System.IO;
    using System.Web.UI.WebControls;
    using Licensing;
    using WebControls;

    public class UploadLicensePage : BRIRERELGlobalAdminPageBase
    {
        #region Private fields
        protected FileUpload LicenseFileUpload;
        protected Microsoft.SharePoint.WebControls.InputFormTextBox LicenseFileText;
        protected InputFormError FormError;
        protected Button ButtonOk;
        #endregion

        #region Construction

        public UploadLicensePage()
        {
        }

        #endregion

        #region Overriden members

        public override string PageToRedirectOnCancel
        {
            get
            {
                return "ManageLicense.aspx";
            }
        }

        #endregion

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            ButtonOk.Click += new EventHandler(ButtonOkClick);
        }

        private void ButtonOkClick(object sender, EventArgs e)
        {
            try
            {
                String license;

                // An uploaded file wins over the text box, which is read only when no file was
                // posted.
                if (LicenseFileUpload.HasFile)
                {
                    using (var reader = new StreamReader(LicenseFileUpload.FileContent))
                    {
                        license = reader.ReadToEnd();
                    }
                }
                else
                    license = LicenseFileText.Text;

                // Null or empty input, such as an empty file, sets the required-field message and
                // nothing is saved.
                if (String.IsNullOrEmpty(license))
                    FormError.ErrorMessage = Strings.LicenseUpload_RequiredLicenseFieldError;
                else
                {
                    // Validation runs before Save, so a license that fails to validate throws
                    // LicenseException and is never stored; the catch below shows that exception's
                    // message.
                    ApplicationLicense.Validate(license);
                    BRIRERELLicense.Save(license);
                    Page.Response.Redirect("ManageLicense.aspx");
                }
            }
            catch (LicenseException ex)
            {
                FormError.ErrorMessage = ex.Message;
            }
        }
    }
}
