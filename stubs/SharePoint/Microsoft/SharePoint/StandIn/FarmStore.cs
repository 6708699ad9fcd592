// Stand-in for SharePoint Server 2013: the configuration and content databases, kept as one farm file.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace Microsoft.SharePoint.StandIn
{
    /// <summary>
    /// Keeps the farm in one file shared by every process (and, within a process, changes a copy of
    /// the farm, so readers on other threads keep a consistent one). The path comes from one setting: the
    /// environment variable SPFARM_FILE, else the appSetting SPFarmFile of the current (web.)config.
    /// The file is read on first use and again whenever it changed since it was read; every write
    /// takes a lock file, reads the file again if it changed, applies the change and writes the
    /// whole farm back (temporary file, then move).
    /// </summary>
    internal static class FarmStore
    {
        public const string EnvironmentVariable = "SPFARM_FILE";
        public const string AppSettingName = "SPFarmFile";

        private static readonly object Sync = new object();
        private static FarmData data;
        private static string loadedPath;
        private static DateTime loadedStamp;
        private static long loadedLength;
        private static int writeDepth;
        private static int generation;

        /// <summary>Objects materialised from the current data, by Id (SharePoint's configuration object cache).</summary>
        internal static readonly Dictionary<Guid, object> ObjectCache = new Dictionary<Guid, object>();

        /// <summary>Changes each time the data is read again from the file; handles resolve their data again then.</summary>
        public static int Generation
        {
            get { return generation; }
        }

        public static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(EnvironmentVariable);
                if (string.IsNullOrEmpty(path))
                {
                    try
                    {
                        path = ConfigurationManager.AppSettings[AppSettingName];
                    }
                    catch (ConfigurationException)
                    {
                        path = null;
                    }
                }

                if (string.IsNullOrEmpty(path))
                {
                    return null;
                }

                return Path.GetFullPath(Path.IsPathRooted(path) ? path : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
            }
        }

        /// <summary>The farm as last read, read again if the file changed; null when there is no farm file.</summary>
        public static FarmData Data
        {
            get
            {
                lock (Sync)
                {
                    if (writeDepth == 0)
                    {
                        Refresh();
                    }

                    return data;
                }
            }
        }

        /// <summary>The farm without looking at the file again (handles use it between refreshes).</summary>
        public static FarmData Current
        {
            get
            {
                lock (Sync)
                {
                    if (data == null)
                    {
                        Refresh();
                    }

                    return data;
                }
            }
        }

        /// <summary>Applies a change to the farm and writes the whole farm back to its file.</summary>
        public static void Write(Action<FarmData> change)
        {
            lock (Sync)
            {
                if (writeDepth > 0)
                {
                    change(data);
                    return;
                }

                string path = FilePath;
                if (path == null)
                {
                    throw new SPException("This server is not joined to a farm: no farm file is configured (" + EnvironmentVariable + " or appSetting " + AppSettingName + ").");
                }

                using (AcquireLock(path))
                {
                    Refresh();
                    if (data == null)
                    {
                        throw new SPException("The farm file '" + path + "' does not exist.");
                    }

                    // Copy on write: the change is made on a copy, so what other threads of this process
                    // are reading (the previous farm) does not change under them; handles find their
                    // data again in the copy.
                    FarmData previous = data;
                    data = Copy(previous);
                    Invalidate();
                    writeDepth++;
                    try
                    {
                        change(data);
                    }
                    catch
                    {
                        // A change that failed half way is dropped: the farm is as it was before.
                        data = previous;
                        Invalidate();
                        throw;
                    }
                    finally
                    {
                        writeDepth--;
                    }

                    Save(path, data);
                }
            }
        }

        /// <summary>Writes a new farm to the file (stand-in entry used by SPFarm.Create).</summary>
        public static void Create(string path, FarmData farm)
        {
            lock (Sync)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
                using (AcquireLock(path))
                {
                    Save(path, farm);
                }

                data = null;
                Refresh();
            }
        }

        public static byte[] Serialize(object value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                return stream.ToArray();
            }
        }

        public static object Deserialize(byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }

        /// <summary>A deep copy of stored data (used for versions, copies and the recycle bin).</summary>
        public static T Copy<T>(T value)
        {
            return (T)Deserialize(Serialize(value));
        }

        private static void Refresh()
        {
            string path = FilePath;
            if (path == null || !File.Exists(path))
            {
                if (data != null)
                {
                    data = null;
                    Invalidate();
                }

                loadedPath = path;
                return;
            }

            FileInfo info = new FileInfo(path);
            if (data != null && path == loadedPath && info.LastWriteTimeUtc == loadedStamp && info.Length == loadedLength)
            {
                return;
            }

            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        info.Refresh();
                        loadedStamp = info.LastWriteTimeUtc;
                        loadedLength = info.Length;
                        data = (FarmData)new BinaryFormatter().Deserialize(stream);
                    }

                    break;
                }
                catch (IOException) when (attempt < 20)
                {
                    Thread.Sleep(50);
                }
            }

            loadedPath = path;
            Invalidate();
        }

        private static void Invalidate()
        {
            ObjectCache.Clear();
            generation++;
        }

        private static void Save(string path, FarmData farm)
        {
            string temp = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            using (FileStream stream = new FileStream(temp, FileMode.CreateNew, FileAccess.Write))
            {
                new BinaryFormatter().Serialize(stream, farm);
            }

            if (File.Exists(path))
            {
                File.Replace(temp, path, null);
            }
            else
            {
                File.Move(temp, path);
            }

            FileInfo info = new FileInfo(path);
            loadedPath = path;
            loadedStamp = info.LastWriteTimeUtc;
            loadedLength = info.Length;
            if (!object.ReferenceEquals(data, farm))
            {
                data = farm;
                Invalidate();
            }
        }

        /// <summary>Takes the farm's lock file (created exclusively; a lock older than a minute is taken as abandoned).</summary>
        private static IDisposable AcquireLock(string path)
        {
            string lockPath = path + ".lock";
            DateTime start = DateTime.UtcNow;
            while (true)
            {
                try
                {
                    FileStream stream = new FileStream(lockPath, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                    return new LockFile(stream, lockPath);
                }
                catch (IOException)
                {
                    try
                    {
                        if (File.Exists(lockPath) && DateTime.UtcNow - File.GetLastWriteTimeUtc(lockPath) > TimeSpan.FromMinutes(1))
                        {
                            File.Delete(lockPath);
                            continue;
                        }
                    }
                    catch (IOException)
                    {
                    }

                    if (DateTime.UtcNow - start > TimeSpan.FromMinutes(2))
                    {
                        throw new SPException("The farm file '" + path + "' stays locked by another process.");
                    }

                    Thread.Sleep(20);
                }
            }
        }

        private sealed class LockFile : IDisposable
        {
            private readonly FileStream stream;
            private readonly string path;

            public LockFile(FileStream stream, string path)
            {
                this.stream = stream;
                this.path = path;
            }

            public void Dispose()
            {
                this.stream.Dispose();
                File.Delete(this.path);
            }
        }
    }
}
