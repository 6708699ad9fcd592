using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using AldaTec.Diagnostics;
using AldaTec.Platform;
using AldaTec.Platform.Administration;

namespace AldaTec.CopyMove.Administration
{
    public class LinksListCleanupJob : BRIRERELTimerJob
    {
        public const string JobName = "BRIRERELCopyMoveLinksListCleanup";

        private readonly ILog m_logger = LogManager.GetLogger();

        /// <summary>
        /// Parameterless constructor for the timer framework to rebuild a stored job; it sets no
        /// title.
        /// </summary>
        public LinksListCleanupJob()
        {
        }

        /// <summary>
        /// SPJobLockType.Job lets only one server run the job at a time.
        /// </summary>
        public LinksListCleanupJob(SPService service)
            : base(JobName, service, SPServer.Local, SPJobLockType.Job)
        {
            Title = "CopyMove for SharePoint - Personal links cleanup";
        }

        public override void Execute(Guid targetInstanceId)
        {
            try
            {
                if (!CopyMoveApplication.IsInitialized)
                {
                    CopyMoveApplication.Initialize();
                }

                m_logger.Info("CopyMove for SharePoint - Starting personal links cleanup");

                DeleteExpiredDestinationLinks();

                m_logger.Info("CopyMove for SharePoint - Completed personal links cleanup");
            }
            catch (Exception ex)
            {
                m_logger.Error(ex.ToString());
                // Rethrown after logging so the timer service sees the run fail.
                throw;
            }
        }

        internal static void Create()
        {
            Create(SPFarm.Local.TimerService);
        }

        internal static void Remove()
        {
            Remove(SPFarm.Local.TimerService);
        }

        private static void Create(SPService service)
        {
            // Stops any job with this name before the new one is saved.
            Remove(service);

            var timerJob = new LinksListCleanupJob(service);

            // Due on the 1st of each month, at some time within the window from hour 1 to hour 5.
            var schedule = new SPMonthlySchedule { BeginDay = 1, EndDay = 1, BeginHour = 1, EndHour = 5 };
            timerJob.Schedule = schedule;

            timerJob.Update();
        }

        private static void Remove(SPService service)
        {
            Stop(service, JobName);
        }

        private void DeleteExpiredDestinationLinks()
        {
            var settings = CopyMoveSettings.Load(SPFarm.Local);

            if (!String.IsNullOrEmpty(settings.LinksListUrl))
            {
                // Handed to the retention policy call as its default expiry in days.
                const int defaultLinkExpireDays = 90;

                // The prefix test ignores case; a value without either prefix does not name a site
                // collection and leads to a farm-wide pass.
                if (settings.LinksListUrl.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || settings.LinksListUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    DeleteExpiredDestinationLinksInSiteCollection(settings.LinksListUrl, defaultLinkExpireDays);
                }
                else
                {
                    DeleteExpiredDestinationLinksInAllSiteCollections(defaultLinkExpireDays);
                }
            }
        }

        private void DeleteExpiredDestinationLinksInSiteCollection(string siteCollectionUrl, int defaultLinkExpireDays)
        {
            SPSite siteCollection = null;

            try
            {
                siteCollection = new SPSite(siteCollectionUrl);
                // A read-only or read-locked site collection is left alone.
                if (!siteCollection.ReadOnly && !siteCollection.IsReadLocked)
                {
                    DeleteExpiredDestinationLinksInSiteCollection(siteCollection, defaultLinkExpireDays);
                }
            }
            finally
            {
                // Disposed whenever the SPSite was created; if the constructor itself throws, the
                // exception reaches Execute, which logs and rethrows it.
                if (siteCollection != null)
                {
                    siteCollection.Dispose();
                }
            }
        }

        private void DeleteExpiredDestinationLinksInAllSiteCollections(int defaultLinkExpireDays)
        {
            foreach (var webApplication in SPWebService.ContentService.WebApplications)
            {
                // Web applications that are not online are skipped.
                if (webApplication.Status == SPObjectStatus.Online)
                {
                    DeleteExpiredDestinationLinksInWebApplication(webApplication, defaultLinkExpireDays);
                }
            }
        }

        private void DeleteExpiredDestinationLinksInWebApplication(SPWebApplication webApplication, int defaultLinkExpireDays)
        {
            m_logger.Info("Deleting expired CopyMove destination links in the Web Application '{0}'", webApplication.GetResponseUri(SPUrlZone.Default));

            foreach (SPSite siteCollection in webApplication.Sites)
            {
                // Set before the try so the warnings below have a value to log even if reading Url
                // throws.
                var siteUrl = "undefined";
                try
                {
                    siteUrl = siteCollection.Url;

                    if (siteCollection.ReadOnly)
                    {
                        continue;
                    }
                    if (siteCollection.IsReadLocked)
                    {
                        continue;
                    }

                    DeleteExpiredDestinationLinksInSiteCollection(siteCollection, defaultLinkExpireDays);

                }
                catch (UnauthorizedAccessException unauthorizedAccessException)
                {
                    // Access, IO and SharePoint errors for one site collection are logged as
                    // warnings and the loop moves on; any other exception ends the run.
                    m_logger.Warn("Cannot open site '{0}'", unauthorizedAccessException, siteUrl);
                }
                catch (System.IO.IOException ioException)
                {
                    m_logger.Warn("Cannot open site '{0}'", ioException, siteUrl);
                }
                catch (SPException spException)
                {
                    m_logger.Warn("Cannot open site '{0}'", spException, siteUrl);
                }
                finally
                {
                    // Every SPSite from the Sites enumeration is disposed here, skipped ones
                    // included.
                    siteCollection.Dispose();
                }
            }
        }
        private void DeleteExpiredDestinationLinksInSiteCollection(SPSite siteCollection, int defaultLinkExpireDays)
        {
            m_logger.Debug("Deleting expired CopyMove destination links in the Site Collection '{0}'", siteCollection.Url);

            // A new settings object is passed here, not the farm settings loaded in
            // DeleteExpiredDestinationLinks.
            var client = new LinksListManager(siteCollection, new CopyMoveSettings());
            // The context carries only the site collection and its root web; its other arguments
            // are null.
            var context = new BRIRERELContext(null, null, siteCollection, siteCollection.RootWeb, null, null, null);
            client.ApplyDestinationLinksRetentionPolicy(context, defaultLinkExpireDays);
        }
    }
}
