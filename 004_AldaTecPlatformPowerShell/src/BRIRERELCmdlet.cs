using System;
using System.Management.Automation;
namespace AldaTec.Platform.PowerShell
{
    /// <summary>
    /// Base Cmdlet class
    /// </summary>
    public abstract class BRIRERELCmdlet : PSCmdlet
    {
        #region Methods

        /// <summary>
        /// Execute implementation in the derived classes.
        /// </summary>
        protected abstract void Execute();

        /// <summary>
        /// Initializes platform.
        /// </summary>
        protected override void BeginProcessing()
        {
            base.BeginProcessing();

            // Initialization runs only once per process; later commands reuse the initialized
            // platform.
            if (!BRIRERELPlatformApplication.IsPlatformInitialized)
            {
                BRIRERELPlatformApplication.InitializePlatform();
            }
        }

        /// <summary>
        /// Executes base process record and execute.
        /// </summary>
        protected sealed override void ProcessRecord()
        {
            try
            {
                base.ProcessRecord();
                // Sealed so every derived command runs inside this error handling.
                this.Execute();
            }
            catch (Exception e)
            {
                // The failure's HResult, as a decimal string, becomes the error id, so callers can
                // match on the failure code; the exception itself is kept as the inner cause.
                var er = new ErrorRecord(
                    e,
                    e.HResult.ToString(),
                    ErrorCategory.NotSpecified,
                    this);

                // Any failure in a record stops the whole pipeline instead of continuing with the
                // next record.
                this.ThrowTerminatingError(er);
            }
        }

        #endregion
    }
}
