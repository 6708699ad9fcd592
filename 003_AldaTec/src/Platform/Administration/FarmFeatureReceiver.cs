namespace AldaTec.Platform.Administration
{
    using Microsoft.SharePoint;

    /// <summary>
    /// This feature receiver is responsible for all feature activation/deactivation
    /// work on the farm level. This includes scheduling timer jobs that should run 
    /// only once or scheduling configuration jobs and jobs that should be triggered
    /// based upon specific events.
    /// </summary>
    public class FarmFeatureReceiver : SPFeatureReceiver
    {
        public FarmFeatureReceiver()
        {
        }

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // Activation schedules a one-time job rather than patching files inside the activation
            // call.
            PostInstallJob.Start();
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            // Removes any pending or existing instance of the job.
            PostInstallJob.Stop();
        }
    }
}
