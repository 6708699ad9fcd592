/*
 * Holds process-wide platform state in static fields: the diagnostics log file path, an in-memory
 * cache, the loaded license and the logging configuration. InitializePlatform must be called
 * first. Under syncObject it runs Initialize with elevated SharePoint privileges. Initialize loads
 * settings, builds the log path, configures logging, creates the cache, loads the license and
 * subscribes to farm changes, and only then sets the initialized flag. Until then the Cache,
 * LogFilename, PlatformSettings and License accessors throw InvalidOperationException. A change to
 * the local farm object resets the trace log level and reloads the license.
 */
using System;
using System.IO;
using AldaTec.Common.Caching;
using AldaTec.Diagnostics;
using AldaTec.Licensing;
using AldaTec.Platform.Configuration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace AldaTec.Platform
{
	public class BRIRERELApplication
	{
		#region Private fields

		private static readonly ILog Logger = LogManager.GetLogger("BRIRERELApplication");

		/// <summary>
		/// Set only as the last step of Initialize, so it reads true only after every setup step
		/// has run.
		/// </summary>
		private static bool isPlatformInitialized;
		private static string logFileName;
		private static ICache cache;
		private static BRIRERELLicense license;
		private static LogConfiguration logConfiguration;

		protected static object syncObject = new object();

		#endregion

		#region Public members

		public static bool IsPlatformInitialized
		{
			get { return isPlatformInitialized; }
		}

		public static ICache Cache
		{
			get
			{
				CheckInitialized();
				return cache;
			}
		}

		public static string LogFilename
		{
			get
			{
				CheckInitialized();
				return logFileName;
			}
		}

		public static PlatformSettings PlatformSettings
		{
			get
			{
				CheckInitialized();

				// Settings are cached for 15 minutes under "PlatformSettings", overriding the
				// cache's 10-minute default. A miss reloads them inside the lock, so concurrent
				// misses load one after another and each stores its own instance.
				PlatformSettings platformSettings = cache["PlatformSettings"] as PlatformSettings;
				if (platformSettings == null)
				{
					lock (syncObject)
					{
						platformSettings = LoadPlatformSettings();
						if (platformSettings != null)
						{
							cache.Put("PlatformSettings", platformSettings, TimeSpan.FromMinutes(15));
						}
					}
				}

				return platformSettings;
			}
		}

		public static BRIRERELLicense License
		{
			get
			{
				CheckInitialized();

				// After a failed load an empty BRIRERELLicense is returned instead of null; it is
				// created on each call and not stored.
				if (license == null)
				{
					return new BRIRERELLicense();
				}

				return license;
			}
		}

		#endregion

		protected BRIRERELApplication()
		{
		}

		#region Initialization

		public static void InitializePlatform()
		{
			// The unlocked test skips the lock once initialized; the test inside the lock stops a
			// thread that waited on it from initializing a second time.
			if (!isPlatformInitialized)
			{
				lock (syncObject)
				{
					if (!isPlatformInitialized)
					{
						SPSecurity.RunWithElevatedPrivileges(delegate
						                                     	{
						                                     		Initialize();
						                                     	});
					}
				}
			}
		}

		private static void Initialize()
		{
			PlatformSettings settings = LoadPlatformSettings();

			// Calculate the full filename
			if (logFileName == null)
			{
				// Kept across calls, so a retry after a failed Initialize reuses it. Example: on
				// machine WEB01 the file is WEB01-AldaTec-Diagnostics.log, in an AldaTec folder
				// under the SharePoint log location.
				logFileName = Path.Combine(SPDiagnosticsService.Local.LogLocation, "AldaTec");
				logFileName = Path.Combine(logFileName, Environment.MachineName + "-AldaTec-Diagnostics.log");
			}

			// Configuration logging
			if (!LogManager.IsConfigured)
			{
				// Skipped if logging is already configured; later setting changes reach the file
				// appender through ReconfigureLogging instead.
				ConfigureLogging(settings.EnabledDetailedLogging);
			}

			// Cache
			if (cache == null)
			{
				cache = GetDefaultCache();
			}

			// License
			LoadLicense();

			// Handle changes to the SP farm object
			SPFarm.ObjectChanged += OnObjectChanged;
			isPlatformInitialized = true;
		}

		private static PlatformSettings LoadPlatformSettings()
		{
			PlatformSettings settings = PlatformSettings.Load();
			settings.Freeze();

			return settings;
		}

		#endregion

		#region Initialize license

		private static void LoadLicense()
		{
			try
			{
				// A LicenseException is logged and swallowed, leaving the license field as it was.
				license = BRIRERELLicense.LoadLicense();
			}
			catch (LicenseException e)
			{
				Logger.Error(e.Message, e);
			}
		}

		private static ICache GetDefaultCache()
		{
			// Configure cache
			IMemoryCache newCache = CacheFactory.CreateMemoryCache("AldaTecApplicationCache");

			// Setup scavenger policy
			IFIFOCacheScavengerPolicy policy = CacheFactory.CreateFIFOScavengerPolicy();
			newCache.ScavengerPolicy = policy;

			// Setup scavenger runner
			newCache.ScavengingInterval = TimeSpan.FromMinutes(2);
			// Scavenging runs every 2 minutes with a FIFO policy, and a 10-minute absolute
			// expiration is set as the default value policy. Init is called only after all of
			// these settings are applied.
			newCache.MaxItemCount = 1000;
			newCache.ScavengeImmediatelyItemCount = 2000;

			// Setup generic cache item policies
			newCache.SetDefaultValuePolicies(new ICacheValuePolicy[]
			                                 	{
			                                 		CacheFactory.CreateAbsoluteExpirationValuePolicy(TimeSpan.FromMinutes(10))
			                                 	});

			newCache.Init();

			return newCache;
		}

		#endregion

		#region Initialize logging

		private static void ConfigureLogging(bool enabledDetailedLogging)
		{
			try
			{
				logConfiguration = new LogConfiguration();

				FileInfo fileInfo = new FileInfo(logFileName);
				if (!Directory.Exists(fileInfo.DirectoryName))
				{
					Directory.CreateDirectory(fileInfo.DirectoryName);
				}

				LogFileAppender logFileAppender = new LogFileAppender("BRIREREL_LogFileAppender", logFileName);
				if (enabledDetailedLogging)
				{
					logFileAppender.MinLevel = LogLevel.Debug;

				}
				else
				{
					logFileAppender.MinLevel = LogLevel.Info;
				}

				int writeFrequency;
				if (logFileAppender.MinLevel == LogLevel.Debug)
				{
					writeFrequency = 2500;
				}
				else
				{
					writeFrequency = 250;
				}

				logConfiguration.Appenders.Add(new BufferedLogAppender(logFileAppender, writeFrequency, 30000));

				WindowsEventLogAppender eventLogAppender = null;
				Exception eventLogAppenderCreationException = null;

				// This fails if we are running in a low trust (sandboxed) solution.
				try
				{
					eventLogAppender = new WindowsEventLogAppender("BRIREREL_EventLogAppender", "SharePoint Products");
					eventLogAppender.MinLevel = LogLevel.Error;

					logConfiguration.Appenders.Add(new BufferedLogAppender(eventLogAppender, 50, 60000));
				}
				catch (Exception e)
				{
					// The failure is logged only after LogManager.Configure, so the error goes
					// through the file appender configured above.
					eventLogAppenderCreationException = e;
				}

				LogManager.Configure(logConfiguration);

				Logger.Info("Trace logging successfully configured.");
				Logger.Info("  Trace file log level = " + logFileAppender.MinLevel.ToString());
				if (eventLogAppender != null)
				{
					Logger.Info("  Windows Event log level = " + eventLogAppender.MinLevel.ToString());
				}

				if (eventLogAppenderCreationException != null)
				{
					Logger.Error("Could not configure the Windows Event Log", eventLogAppenderCreationException);
				}
				else
				{
					Logger.Info("Windows Event Logging was successfully configured.");
				}
			}
			catch (Exception)
			{
				// Never throws...
			}
		}

		private static void ReconfigureLogging()
		{
			try
			{
				if (logConfiguration != null)
				{
					PlatformSettings settings = LoadPlatformSettings();

					LogLevel level;
					if (settings.EnabledDetailedLogging)
					{
						level = LogLevel.Debug;
					}
					else
					{
						level = LogLevel.Info;
					}

					// The appender is looked up by name, so this string must match the one given
					// to the LogFileAppender in ConfigureLogging.
					logConfiguration.SetLogLevel("BRIREREL_LogFileAppender", level, LogLevel.Fatal);
					Logger.Info("Reconfigured trace log file level to: " + level.ToString());
				}
			}
			catch (Exception e)
			{
				Logger.Fatal(e.Message, e);
			}
		}

		#endregion

		private static void OnObjectChanged(object sender, SPConfigurationChangeEventArgs e)
		{
			if (SPFarm.Local.Id == e.ObjectId)
			{
				ReconfigureLogging();
				// Cleared first, so a LicenseException during reload leaves no stale license;
				// License then returns an empty one.
				license = null;
				LoadLicense();
			}
		}

		private static void CheckInitialized()
		{
			if (!isPlatformInitialized)
			{
				throw new InvalidOperationException("Platform has not been initialized. Please call BRIRERELApplication.Initialize() first!");
			}
		}
	}
}
