// Stand-in for SharePoint Server 2013: the base of feature receivers (a feature's code).
namespace Microsoft.SharePoint
{
    /// <summary>SharePoint calls these when the feature is installed, activated, deactivated, uninstalled or upgraded; by default they do nothing.</summary>
    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }
    }
}
