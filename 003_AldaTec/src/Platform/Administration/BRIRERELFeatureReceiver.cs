/*
 * Feature receiver that makes sure the platform is initialized whenever a feature is installed,
 * activated, uninstalling or deactivating, and logs each event with the feature's display name.
 * All four overrides go through InitializePlatform, which calls
 * BRIRERELApplication.InitializePlatform only while IsPlatformInitialized is false, so repeated
 * events do not initialize twice. On install and activate the log entry is written first; on
 * uninstall and deactivate initialization runs first.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using AldaTec.Diagnostics;


namespace AldaTec.Platform.Administration
{
  public class BRIRERELFeatureReceiver : SPFeatureReceiver
  {
    #region Constructors (1)

    protected BRIRERELFeatureReceiver()
    {
    }

    #endregion Constructors

    #region Fields (1)

    private static ILog logger = LogManager.GetLogger("BRIRERELFeatureReceiver");

    #endregion Fields

    #region Methods (6)

    public override void FeatureInstalled(SPFeatureReceiverProperties properties)
    {
      logger.Info("Feature Installed: " + properties.Definition.DisplayName);
      this.InitializePlatform();
    }

    public override void FeatureActivated(SPFeatureReceiverProperties properties)
    {
      logger.Info("Feature Activated: " + properties.Definition.DisplayName);
      this.InitializePlatform();
    }

    public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
    {
      this.InitializePlatform();
      logger.Info("Feature Uninstalling: " + properties.Definition.DisplayName);
    }

    public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
    {
      this.InitializePlatform();
      logger.Info("Feature Deactivating: " + properties.Definition.DisplayName);
    }

    /// <summary>
    /// Deletes every timer job in the farm's timer service whose Name exactly equals jobName
    /// (case-sensitive), skips null entries and waits 250 ms after each deletion.
    /// </summary>
    protected static void DeleteTimerJob(SPFarm farm, string jobName)
    {
      foreach (SPJobDefinition job in farm.TimerService.JobDefinitions)
      {
        if (job == null || job.Name != jobName)
          continue;
        job.Delete();
        System.Threading.Thread.Sleep(250);
      }
    }

    private void InitializePlatform()
    {
      if (!BRIRERELApplication.IsPlatformInitialized)
      {
        BRIRERELApplication.InitializePlatform();
      }
    }

    #endregion Methods
  }
}
