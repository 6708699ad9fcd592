using System;
using System.IO;
using System.Linq;
using AldaTec.Platform.Configuration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace AldaTec.Tests.PowerShell
{
    /// <summary>
    /// Get-BRIRERELLicense and Set-BRIRERELLicense run in PowerShell 7 against a farm file made
    /// here: the text the farm holds is what Get writes, and a text that fails validation is
    /// refused by Set with a terminating error while the farm keeps its text.
    /// </summary>
    [Collection("SharePoint farm")]
    public class LicenseCmdletTests : IDisposable
    {
        private readonly string folder;
        private readonly string farmFile;
        private readonly string storedText;

        public LicenseCmdletTests()
        {
            this.folder = Path.Combine(Path.GetTempPath(), "pswf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(this.folder);
            this.farmFile = Path.Combine(this.folder, "farm.bin");
            SPFarm farm = SPFarm.Create(this.farmFile);

            // What the farm holds under the name the platform stores its licence text by; no
            // licence: a text that fails validation.
            this.storedText = "stored text " + Guid.NewGuid().ToString("N");
            PersistedConfigurationString stored = new PersistedConfigurationString("BRIRERELLicense", farm);
            stored.Value = this.storedText;
            stored.Update();
        }

        public void Dispose()
        {
            try { Directory.Delete(this.folder, true); } catch (IOException) { }
        }

        private string FarmText()
        {
            SPFarm farm = SPFarm.Local;
            return ((PersistedConfigurationString)farm.GetObject("BRIRERELLicense", farm.Id, typeof(PersistedConfigurationString))).Value;
        }

        [Fact]
        public void GetWritesTheTextTheFarmHolds()
        {
            PowerShellRunner.Result result = PowerShellRunner.Run(this.farmFile, this.folder,
                "$license = Get-BRIRERELLicense\n" +
                "'TYPE ' + $license.GetType().FullName\n" +
                "'TEXT ' + $license\n");

            Assert.True(result.ExitCode == 0 && result.Error.Length == 0, result.Output + result.Error);
            Assert.Contains("TYPE System.String", result.Output);
            Assert.Contains("TEXT " + this.storedText, result.Output);
        }

        [Fact]
        public void SetRefusesATextThatFailsValidationAndTheFarmKeepsItsText()
        {
            PowerShellRunner.Result result = PowerShellRunner.Run(this.farmFile, this.folder,
                "try { Set-BRIRERELLicense -License 'not a licence' -Verbose 4>&1; 'SET DONE' }\n" +
                "catch { 'SET REFUSED ' + $_.FullyQualifiedErrorId + ' ' + $_.Exception.GetType().Namespace }\n" +
                "try { Set-BRIRERELLicense -License '' } catch { 'EMPTY REFUSED ' + $_.FullyQualifiedErrorId }\n" +
                "'AFTER ' + (Get-BRIRERELLicense)\n");

            Assert.True(result.ExitCode == 0, result.Output + result.Error);
            // try/catch catches only terminating errors: the pipeline stopped at the validation.
            Assert.Contains("VERBOSE: Validating license", result.Output);
            Assert.DoesNotContain("Updating license", result.Output);
            Assert.DoesNotContain("SET DONE", result.Output);
            Assert.Contains("SET REFUSED AldaTec.Platform.PowerShell.SetBRIRERELLicenseCmdlet AldaTec.Licensing", result.Output);
            Assert.Contains("EMPTY REFUSED ParameterArgumentValidationError,AldaTec.Platform.PowerShell.SetBRIRERELLicenseCmdlet", result.Output);
            Assert.Contains("AFTER " + this.storedText, result.Output);
            Assert.Equal(this.storedText, this.FarmText());
        }
    }
}
