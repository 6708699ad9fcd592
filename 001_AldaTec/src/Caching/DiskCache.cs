/*
 * Keeps each cache item in its own file under a directory, while the inherited in-memory structure
 * holds only the entry with its item cleared. Put serializes the item to a file named from the key
 * hash and adds its size to diskSpaceUsed. Get reads the item back, and turns a missing or
 * unreadable file into a MissingEntry. Persist writes the cache object itself to a control file,
 * which Init can restore through Unpersist; otherwise Init deletes old data files on a background
 * thread.
 */
using System;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.IO;
using AldaTec.Common.Caching;
using AldaTec.Diagnostics;
using System.Threading;

namespace Caching
{
	/// <summary>
	/// A DiskCache is a MemoryCache that keeps its data files on disk (in a
	/// specified directory).
	/// </summary>
	[Serializable]
	internal class DiskCache : MemoryCache, IDiskCache, IScavengedCache, ICache, IDisposable
	{
        /// <summary>
        /// Obtained when the type is first used; if logging is not configured by then, LogManager
        /// hands back a DeferredLog.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("DiskCache");

        /// <summary>
        /// NonSerialized fields come back as defaults in a deserialized copy. Unpersist copies only
        /// entries, scavengerPolicy and diskSpaceUsed from that copy, so these fields keep the
        /// current instance's values.
        /// </summary>
        [NonSerialized]
        private string directory;

        [NonSerialized]
        private IFormatter formatter;
        private long diskSpaceUsed;
        [NonSerialized]
        private long maxDiskSpaceUsed;
        private long scavengeImmediatelyDiskSpaceUsed;
        [NonSerialized]
        private bool attemptUnpersist;
        [NonSerialized]
        private int deletionJoinMaxTime;

		/// <summary>
		/// Both disk limits start at Int64.MaxValue, so disk usage triggers no scavenging until
		/// they are set; the deleter wait defaults to 60 seconds.
		/// </summary>
		internal DiskCache(string name, string dirName, bool attemptUnpersist)
			: base(name)
		{
            formatter = new BinaryFormatter();
            maxDiskSpaceUsed = Int64.MaxValue;
            scavengeImmediatelyDiskSpaceUsed = Int64.MaxValue;
            deletionJoinMaxTime = 60;
			directory = dirName;
			this.attemptUnpersist = attemptUnpersist;
            ((BinaryFormatter)formatter).AssemblyFormat = FormatterAssemblyStyle.Simple;
		}

		/// <summary>
		/// The number of bytes of data files the DiskCache may occupy before scavenging removes entries.
		/// During Put operations, scavenging begins when the used disk space comes within a margin
		/// of ScavengeImmediatelyDiskSpaceUsed.
		/// </summary>
		public long MaxDiskSpaceUsed
		{
			get {return maxDiskSpaceUsed;}
			set {maxDiskSpaceUsed = value;}
		}

		/// <summary>
		/// Sets how large the DiskCache is allowed to grow before scavenging is forced during Put operations.
		/// <see cref="MaxDiskSpaceUsed"/>
		/// </summary>
		public long ScavengeImmediatelyDiskSpaceUsed
		{
			get {return scavengeImmediatelyDiskSpaceUsed;}
			set {scavengeImmediatelyDiskSpaceUsed = value;}
		}

		/// <summary>
		/// Returns the number of bytes of data files the DiskCache has written to its directory.
		/// </summary>
		public long DiskSpaceUsed
		{
			get{return diskSpaceUsed;}
		}

		public int DeletionJoinMaxTime
		{
			get {return deletionJoinMaxTime; }
			set {deletionJoinMaxTime = value;}
		}

		/// <summary>
		/// Overridden helper method that takes care of removing from the disk cache as
		/// well as from the data structure the DiskCache inherits from.
		/// </summary>
		/// <param name="key"></param>
		internal override void RemoveFromLocalCache(object key)
		{
			GetFromLocalCache(key, false);
			base.RemoveFromLocalCache(key);

			string filename = CacheKeys.BuildCacheFileName(key, 5, ".cachedata");
            string path = MakePath(filename);

            // Subtracts the file's length before deleting it. An IOException is only logged, and
            // the entry stays removed from memory.
            if (File.Exists(path))
            {
                try
                {
                    FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                    diskSpaceUsed -= fs.Length;
                    fs.Close();
                    File.Delete(path);
                }
                catch (System.IO.IOException e)
                {
                    logger.Warn("The file '" + path + "' was supposed to exist and be deleted; however is was missing, locked or corrupted or somethin': " + e.Message);
                }
            }
		}

		/// <summary>
		/// Persist never scavenges. Otherwise the inherited memory test comes first, then the disk
		/// tests: the timer scavenges above MaxDiskSpaceUsed, and a Put above a threshold inside
		/// the gap between the two limits. Example: limits 1000 and 2000 with a margin of 0.25 give
		/// 2000 - 1000 × 0.25 = 1750, so a Put scavenges above 1750 bytes.
		/// </summary>
		internal override bool Overfull(ScavengingContext context)
		{
			if (context == ScavengingContext.Persist)
				return false;

			if (base.Overfull(context))
				return true;

			if (context == ScavengingContext.Timer && diskSpaceUsed > maxDiskSpaceUsed)
				return true;

			if (context == ScavengingContext.Put)
			{
				long allowedSize = ScavengeImmediatelyDiskSpaceUsed - MaxDiskSpaceUsed;
				// If the immediate limit is below the maximum, the gap counts as 0 and the
				// threshold is the immediate limit itself.
				if (allowedSize < 0)
					allowedSize = 0;

				allowedSize = (long)(allowedSize * ScavengeImmediatelyMargin);
				allowedSize = ScavengeImmediatelyDiskSpaceUsed - allowedSize;

				return DiskSpaceUsed > allowedSize;
			}

			return false;
		}

		internal override bool ScavengeAtPutTime()
		{
			return base.ScavengeAtPutTime() || diskSpaceUsed > scavengeImmediatelyDiskSpaceUsed;
		}

		/// <summary>
		/// The stored entry always has its item cleared. With includeData, the item is read from
		/// the key's file and returned in a new entry carrying the stored policies; without it, the
		/// stored entry is returned as is. A file that cannot be opened or deserialized removes the
		/// entry and returns a MissingEntry, so it reads as a miss.
		/// </summary>
		internal override CacheEntry GetFromLocalCache(object key, bool includeData)
		{
			CacheEntry ce = base.GetFromLocalCache(key, true);
			if (ce == null)
				return null;

			object o = null;

			if (includeData)
			{
				string filename = CacheKeys.BuildCacheFileName(key, 5, ".cachedata");
                string path = MakePath(filename);
				Stream s = null;
				try
				{
					s = new FileStream(path, FileMode.Open, FileAccess.Read);
					o = formatter.Deserialize(s);
					s.Close();
                    return new CacheEntry(key, o, ce.GetValuePolicies());
				}
				catch (SerializationException e)
				{
				    logger.Warn("The file for key '" + key.ToString() + "', named '" + path + "' was opened for cache Get operation. However, the file was missing or corrupt: (" + e.Message + "). Remedied the situation by returning null (which is not an error, strictly)");
				
					base.RemoveEntry(key);
					return new MissingEntry(key);
				}
				catch (IOException e)
				{
				    logger.Warn("The file for key '" + key.ToString() + "', named '" + path + "' was opened for cache Get operation. However, the file was missing or corrupt: (" + e.Message + "). Remedied the situation by returning null (which is not an error, strictly)");
			
					base.RemoveEntry(key);
					return new MissingEntry(key);
				}
			}

			return ce;
		}

		/// <summary>
		/// Writes the item to its file before clearing it from the entry, so the in-memory
		/// structure stores the entry without its item. FileMode.Create overwrites any older file
		/// for the key. An IOException becomes a CacheNotInitializedException.
		/// </summary>
		internal override void PutInLocalCache(CacheEntry entry)
		{
			object o = entry.GetItem();
			string filename = CacheKeys.BuildCacheFileName(entry.GetKey(), 5, ".cachedata");
            string path = MakePath(filename);
			Stream s = null;
			try
			{
				// getting the path may fail -
				try
				{
					s = new FileStream(path, FileMode.Create, FileAccess.Write);
				}
				catch (DirectoryNotFoundException)
				{
					// Opening fails when a hashed subdirectory does not exist yet; ExtendPath
					// creates it and the open is tried once more.
					ExtendPath(filename);
					s = new FileStream(path, FileMode.Create, FileAccess.Write);
				}

				formatter.Serialize(s, o);
				diskSpaceUsed += s.Length;
				s.Close();

				entry.SetItem(null);
				base.PutInLocalCache(entry);
			}
			catch (IOException e)
			{
				logger.Warn("The file for key '" + entry.GetKey().ToString() + "' named '" + path + "' had an error in a write operation: " + e.Message
					+ ". At next Get operation on this key, null will be returned. Throwing exception.");

				throw new CacheNotInitializedException("The file for key '" + entry.GetKey().ToString() + "' named '" + path + "' had an error in a write operation: " + e.Message);
			}
		}

		protected override bool LocalCacheSupportsPersistence
		{
			get { return true; }
		}

		/// <summary>
		/// Locks the cache while base.Persist runs and the control file is rewritten whole; an
		/// IOException only produces a warning.
		/// </summary>
		public override void Persist()
		{
			lock(this)
			{
				FileStream fs = null;
				try
				{
					base.Persist ();

					logger.Info("'" + cacheName + "' persisting");

					fs = new FileStream(directory + '\\' + "cachecontrol.cachecontrol", FileMode.Create, FileAccess.Write);
					formatter.Serialize(fs, this);
					fs.Close();
				}
				catch (IOException e)
				{
					logger.Warn("Could not persist '" + cacheName + "' in dir '" + directory + "':" + e.Message + ". Not throwing exceptions...");
				}
			}
		}

		/// <summary>
		/// Restores entries, scavenger policy and disk usage from the control file into this
		/// instance. Any failure is logged and returns false, including a missing file or a call
		/// after initialization, whose exception is caught here too. Init then deletes the data
		/// files.
		/// </summary>
		internal override bool Unpersist()
		{
			FileStream fs = null;
			logger.Info("'" + cacheName + "' unpersisting");

			try
			{
				fs = new FileStream(directory + '\\' + "cachecontrol.cachecontrol", FileMode.Open, FileAccess.Read);
				DiskCache other = (DiskCache)formatter.Deserialize(fs);
				lock(this)
				{
					if (initialized)
						throw new Exception("No unpersisting is allowed after Init()!");

					// Manually unpersist only these vars - the others are transient.
					entries = other.entries;
					other.entries = null;
					scavengerPolicy = other.scavengerPolicy;
					diskSpaceUsed = other.diskSpaceUsed;
					other.scavengerPolicy = null;

					logger.Info("'" + cacheName + "' unpersist succesful; Count: " + (entries == null ? "null" : Count.ToString()));

					return true;
				}
			}
			catch (Exception e)
			{
				logger.Warn("Unpersist of '" + cacheName + "' from directory + '" + directory + "' failed: " + e.Message);
				return false;
			}
			finally
			{
				if (fs != null)
					fs.Close();
			}
		}

		/// <summary>
		/// With an existing directory, Init restores from the control file when attemptUnpersist is
		/// set. If it is not set, or the restore fails, Init deletes the old data files. A missing
		/// directory is created. base.Init runs last.
		/// </summary>
		public override void Init()
		{
			logger.Info("'" + cacheName + "' initing");

			if (Directory.Exists(directory))
			{
				if (!attemptUnpersist || !Unpersist())
					KillFiles();
			} 
			else
			{
				Directory.CreateDirectory(directory);
			}
			
			base.Init();
		}

        private string MakePath(string x)
        {
            return directory + "\\" + x;
        }

        /// <summary>
        /// Creates each directory named in a relative file path except the last segment, which is
        /// the file. Example: "3\CA\9F.cachedata" creates dir\3 and then dir\3\CA.
        /// </summary>
        private void ExtendPath(string x)
        {
            string path = MakePath("");

            string[] levels = x.Split('\\');
            for (int i=0; i < levels.Length - 1; i++)
            {
                string s = path + levels[i];
                if (!Directory.Exists(s))
                    Directory.CreateDirectory(s);
                path = s + "\\";
            }
        }


        /// <summary>
        /// Deletes the cache's data files in the cache directory and all its subdirectories.
        /// </summary>
        private void KillFilesTask()
        {
            logger.Info("FileKiller thread started!");

            // iterating the directories, killing their files!
            KillDirectoryContent(directory);

            logger.Info("FileKiller thread done!");
        }
        /// <summary>
        /// Deletes only *.cachedata files, so the control file stays. The lock is held per
        /// directory, not across the recursion, so cache operations can run between directories.
        /// </summary>
        private void KillDirectoryContent(string dir)
        {
            lock (this)
            {
                foreach (string file in Directory.GetFiles(dir, "*.cachedata"))
                    File.Delete(file);
            }

            foreach (string subDir in Directory.GetDirectories(dir))
                KillDirectoryContent(subDir);
        }

        /// <summary>
        /// Runs the deletion on its own thread and waits at most DeletionJoinMaxTime seconds. Init
        /// then carries on even while the deleter is still running.
        /// </summary>
        private void KillFiles()
        {
            Thread killer = new Thread(new ThreadStart(KillFilesTask));
            killer.Start();
            killer.Join(TimeSpan.FromSeconds((double)deletionJoinMaxTime));

            if (killer.IsAlive)
                logger.Warn("'" + cacheName + "' quit waiting for its file deleter task. This may cause some data to be lost, as the deleter task is still running, and may kill newly stored entries (the cache is allowed to lose entries, though).");
        }
	}
}
