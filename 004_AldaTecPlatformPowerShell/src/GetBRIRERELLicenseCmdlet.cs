/*
 * Implements the Get-BRIRERELLicense cmdlet, which loads the saved license key with
 * BRIRERELLicense.LoadKeyFile and writes it to the pipeline as a single string.
 */
using System;
using System.Management.Automation;

namespace AldaTec.Platform.PowerShell
{
    [Cmdlet(VerbsCommon.Get, "BRIRERELLicense")]
    [CmdletBinding]
    public class GetBRIRERELLicenseCmdlet : BRIRERELCmdlet
    {
        protected override void Execute()
        {
            try
            {
                string license = BRIRERELLicense.LoadKeyFile();

                base.WriteObject(license);
            }
            catch (Exception exc)
            {
                // If loading fails, the cmdlet stops with a terminating error that carries the
                // original exception.
                ErrorRecord er = new ErrorRecord(exc, "", ErrorCategory.NotSpecified, this);
                base.ThrowTerminatingError(er);
            }
        }
    }
}
