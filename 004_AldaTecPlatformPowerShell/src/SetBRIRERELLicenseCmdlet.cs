/*
 * Implements the Set-BRIRERELLicense cmdlet. It takes a mandatory, non-empty License string,
 * checks it with ApplicationLicense.Validate, and then stores it with BRIRERELLicense.Save,
 * reporting each step as verbose output.
 */
using System;
using System.Management.Automation;
using AldaTec.Licensing;

namespace AldaTec.Platform.PowerShell
{
    [Cmdlet(VerbsCommon.Set, "BRIRERELLicense")]
    [CmdletBinding]
    public class SetBRIRERELLicenseCmdlet : BRIRERELCmdlet
    {
        [Parameter(Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string License { get; set; }

        protected override void Execute()
        {
            try
            {
                base.WriteVerbose("Validating license");
                // Validation runs before Save, so if it throws, the new key is never written and
                // the stored license is left as it was.
                AldaTec.Licensing.ApplicationLicense.Validate(License);

                base.WriteVerbose("Updating license");
                BRIRERELLicense.Save(License);

                base.WriteVerbose("Success");
            }
            catch (Exception exc)
            {
                // A failure in either step stops the cmdlet with a terminating error.
                ErrorRecord er = new ErrorRecord(exc, "", ErrorCategory.NotSpecified, this);
                base.ThrowTerminatingError(er);
            }
        }
    }
}
