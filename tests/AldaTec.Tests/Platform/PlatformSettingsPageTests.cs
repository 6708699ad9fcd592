using System;
using System.Reflection;
using System.Web;
using System.Web.UI.WebControls;
using AldaTec.Platform.Configuration;
using AldaTec.Platform.WebPages;
using Microsoft.SharePoint.WebControls;
using Xunit;

namespace AldaTec.Tests.Platform
{
    /// <summary>
    /// The platform settings page through its own code: the detailed-logging switch is stored in the farm
    /// and read back from there, by the page and by what the bootstrap loads.
    /// </summary>
    [Collection("SharePoint farm")]
    public class PlatformSettingsPageTests : IDisposable
    {
        private readonly PlatformFarm farm = new PlatformFarm();

        public void Dispose()
        {
            this.farm.Dispose();
        }

        [Fact]
        public void DetailedLoggingSwitchIsStoredInTheFarmAndReadBack()
        {
            PlatformSettingsPage page = NewPage();
            // On load the page fills the checkbox and the trace log path from the stored settings;
            // a new farm has detailed logging off.
            Invoke(page, "Page_Load");
            Assert.False(Field<CheckBox>(page, "enableDetailedLoggingCheckBox").Checked);
            Assert.Contains("AldaTec", Field<EncodedLiteral>(page, "traceLogPathLiteral").Text);

            Field<CheckBox>(page, "enableDetailedLoggingCheckBox").Checked = true;
            // Validation runs before the click, as it would on a real postback.
            page.Validate();
            // The page ends with a redirect to the operations page, which needs the request's response.
            TargetInvocationException end = Assert.Throws<TargetInvocationException>(() => Invoke(page, "buttonOk_Click"));
            Assert.IsType<HttpException>(end.InnerException);

            // The switch was stored before the redirect failed, so the farm holds true despite the
            // exception.
            Assert.True(PlatformSettings.Load().EnabledDetailedLogging);
            // A fresh page reads the value back from the farm, not from the first page's controls.
            PlatformSettingsPage again = NewPage();
            Invoke(again, "Page_Load");
            Assert.True(Field<CheckBox>(again, "enableDetailedLoggingCheckBox").Checked);
        }

        private static PlatformSettingsPage NewPage()
        {
            // With no markup to create them, every control the page's code touches is set here.
            PlatformSettingsPage page = new PlatformSettingsPage();
            Set(page, "traceLogPathLiteral", new EncodedLiteral());
            Set(page, "enableDetailedLoggingCheckBox", new CheckBox());
            Set(page, "buttonOk", new Button());
            return page;
        }

        private static T Field<T>(object page, string name)
        {
            return (T)page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
        }

        private static void Set(object page, string name, object value)
        {
            page.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, value);
        }

        private static void Invoke(object page, string handler)
        {
            page.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { null, EventArgs.Empty });
        }
    }
}
