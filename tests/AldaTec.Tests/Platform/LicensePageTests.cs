using System;
using System.IO;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using AldaTec.Platform;
using AldaTec.Platform.AdminPages;
using AldaTec.Platform.Configuration;
using AldaTec.Platform.WebControls;
using AldaTec.Platform.WebPages;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Xunit;

namespace AldaTec.Tests.Platform
{
    /// <summary>
    /// The licence pages of Central Administration, through their own code: a licence text is validated
    /// before it is stored in the farm, Reset removes the stored licence, and LicenseInfo shows the status.
    /// No licence, key or default licence exists, so every text is refused.
    /// </summary>
    [Collection("SharePoint farm")]
    public class LicensePageTests : IDisposable
    {
        private readonly PlatformFarm farm = new PlatformFarm();

        public void Dispose()
        {
            this.farm.Dispose();
        }

        /// <summary>
        /// The two upload pages share the same logic under different field and handler names, so
        /// one test runs both.
        /// </summary>
        [Theory]
        [InlineData(typeof(UploadLicensePage), "LicenseFileUpload", "LicenseFileText", "FormError", "ButtonOkClick")]
        [InlineData(typeof(LicenseUploadPage), "licenseFileUpload", "licenseFileText", "formError", "buttonOk_Click")]
        public void UploadRefusesAnEmptyFieldAndATextThatFailsValidationAndStoresNothing(Type pageType, string upload, string text, string error, string click)
        {
            // The page is built without a request or markup, so its controls are set into private
            // fields by reflection.
            Page page = (Page)Activator.CreateInstance(pageType);
            InputFormTextBox licenseText = new InputFormTextBox();
            InputFormError formError = new InputFormError();
            Set(page, upload, new FileUpload());
            Set(page, text, licenseText);
            Set(page, error, formError);

            // The first click has an empty text box and no uploaded file, which gives the
            // required-field error.
            Click(page, click);
            Assert.Equal(Strings.LicenseUpload_RequiredLicenseFieldError, formError.ErrorMessage);

            // Any text is refused because no licence or key exists; the message has to differ from
            // the empty-field one.
            licenseText.Text = "-----BEGIN LICENSE-----\nnot a licence\n-----END LICENSE-----";
            Click(page, click);
            Assert.NotEqual(Strings.LicenseUpload_RequiredLicenseFieldError, formError.ErrorMessage);
            Assert.False(string.IsNullOrEmpty(formError.ErrorMessage));
            Assert.Null(StoredLicense());
        }

        [Fact]
        public void ResetRemovesTheStoredLicenseAndLicenseInfoShowsTheRefusal()
        {
            // This text is stored under the same name that StoredLicense looks up. It is no valid
            // licence, so LicenseInfo already shows it in red.
            new PersistedConfigurationString("BRIRERELLicense", this.farm.Farm) { Value = "a licence text stored earlier" }.Update();
            Assert.Contains("color:red", Render(new LicenseInfo()));

            ManageLicensePage page = new ManageLicensePage();
            Click(page, "Reset");

            Assert.Null(StoredLicense());
            Assert.False(BRIRERELLicense.GetLicense().IsValid);
            string html = Render(new LicenseInfo());
            Assert.Contains(Strings.ResourceManager.GetString("LicenseInfo_Status_InvalidLicenseError"), html);
            Assert.Contains("Error32.gif", html);
        }

        /// <summary>
        /// Looks the persisted object up by name under the local farm; gives null when none is
        /// stored.
        /// </summary>
        private static PersistedConfigurationString StoredLicense()
        {
            SPFarm local = SPFarm.Local;
            return local.GetObject("BRIRERELLicense", local.Id, typeof(PersistedConfigurationString)) as PersistedConfigurationString;
        }

        private static void Set(object page, string field, object value)
        {
            page.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, value);
        }

        private static void Click(object page, string handler)
        {
            // The handlers are private; they are invoked with a null sender and empty event args.
            page.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { null, EventArgs.Empty });
        }

        private static string Render(Control control)
        {
            StringWriter writer = new StringWriter();
            control.RenderControl(new HtmlTextWriter(writer));
            return writer.ToString();
        }
    }
}
