/*
 * Hourly timer job that deletes old entries in the temporary files folder named by the farm
 * settings. Subfolders are removed with their contents once their creation time is more than 12
 * hours past, and files directly in the folder once theirs is more than 6 hours past. If the
 * folder doesn't exist the run does nothing. Execute initializes the application when needed and
 * logs and rethrows any failure, so one entry that can't be deleted ends the run.
 */
using System;
using System.IO;
using System.Security;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using AldaTec.Diagnostics;
using AldaTec.Platform;
using AldaTec.Platform.Administration;

namespace AldaTec.CopyMove.Administration
{
    public class TemporaryFilesCleanupJob : BRIRERELTimerJob
    {
        public const string JobName = "BRIRERELCopyMoveTemporaryFilesCleanup";

        private readonly ILog m_logger = LogManager.GetLogger();

        public TemporaryFilesCleanupJob()
        {
        }

        public TemporaryFilesCleanupJob(SPService service)
            : base(JobName, service, null, SPJobLockType.Job)
        {
            Title = "CopyMove for SharePoint - Temporary files cleanup";
        }

        public override void Execute(Guid targetInstanceId)
        {
            try
            {
                if (!CopyMoveApplication.IsInitialized)
                {
                    CopyMoveApplication.Initialize();
                }

                m_logger.Info("CopyMove for SharePoint - Starting temporary files cleanup");

                DeleteExpiredTemporaryFiles();

                m_logger.Info("CopyMove for SharePoint - Completed temporary files cleanup");
            }
            catch (Exception ex)
            {
                m_logger.Error(ex.ToString());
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

            var timerJob = new TemporaryFilesCleanupJob(service);

            // Due once an hour, at some minute from 0 to 59.
            var schedule = new SPHourlySchedule { BeginMinute = 0, EndMinute = 59 };
            timerJob.Schedule = schedule;

            timerJob.Update();
        }

        private static void Remove(SPService service)
        {
            Stop(service, JobName);
        }

        private void DeleteExpiredTemporaryFiles()
        {
            var settings = CopyMoveSettings.Load(SPFarm.Local);

            var temporaryFilesLocation = settings.TemporaryFilesLocation;

            // Directory.Exists returns false for a null or empty path, so an unset location is
            // skipped without throwing.
            if (Directory.Exists(temporaryFilesLocation))
            {
                // Folders go first; files inside subfolders are removed only through their
                // folder's deletion, never by age on their own.
                DeleteExpiredTemporaryFolders(temporaryFilesLocation);

                DeleteExpiredTemporaryFilesInFolder(temporaryFilesLocation);
            }
        }

        private void DeleteExpiredTemporaryFolders(string temporaryFilesLocation)
        {
            var folders = Directory.GetDirectories(temporaryFilesLocation);

            foreach (var folder in folders)
            {
                var folderInfo = new DirectoryInfo(folder);

                // Uses the folder's own creation time, e.g. a folder created at 08:00 UTC is
                // deleted by the first run after 20:00 UTC.
                if (folderInfo.CreationTimeUtc.AddHours(12) < DateTime.UtcNow)
                {
                    m_logger.Debug("Deleting temporary folder '{0}'", folder);
                    // A read-only file makes the recursive Delete throw, so the flag is cleared on
                    // every nested file first.
                    foreach (var nestedFile in folderInfo.GetFiles("*", SearchOption.AllDirectories))
                    {
                        nestedFile.Attributes &= ~FileAttributes.ReadOnly;
                    }
                    folderInfo.Delete(true);
                }
            }
        }

        private void DeleteExpiredTemporaryFilesInFolder(string temporaryFilesLocation)
        {
            var files = Directory.GetFiles(temporaryFilesLocation);

            foreach (var file in files)
            {
                var fileInfo = new FileInfo(file);

                // The read-only flag is cleared on every top-level file, even one too young to
                // delete, so Delete doesn't fail on it.
                if ((fileInfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    File.SetAttributes(file, fileInfo.Attributes & ~FileAttributes.ReadOnly);
                }

                // e.g. a file created at 08:00 UTC goes with the first run after 14:00 UTC.
                if (fileInfo.CreationTimeUtc.AddHours(6) < DateTime.UtcNow)
                {
                    m_logger.Debug("Deleting temporary file '{0}'", file);
                    fileInfo.Delete();
                }
            }
        }
    }
}
