using System;

using System.IO;
using System.Web;
using System.Web.Caching;

using AldaTec.Common.Caching;

namespace Caching
{
    /// <summary>
    /// Base class for cache value policies.
    /// </summary>
    [Serializable]
    internal abstract class CacheValuePolicy : ICacheValuePolicy, IDisposable
    {
        /// <summary>
        /// An entry is valid only while every one of its policies returns true here.
        /// </summary>
        internal abstract bool IsValid(CacheEntry entry);

        /// <summary>
        /// Returns a fresh policy for the same rule, for example a timeout restarted from now.
        /// </summary>
        internal abstract CacheValuePolicy CreateReinitializedInstance(object key, object item);

        /// <summary>
        /// Hook called on access; the base does nothing.
        /// </summary>
        internal virtual void Accessed(object key, object item) { }

        public virtual void Dispose() { }
    }

    /// <summary>
    /// A timeout cache value policy.
    /// </summary>
    [Serializable]
    internal class TimeoutCachePolicy : CacheValuePolicy
    {
        private TimeSpan duration;
        private DateTime expiration;

        internal TimeoutCachePolicy(TimeSpan duration, DateTime expiration)
        {
            this.duration = duration;
            this.expiration = expiration;
        }

        internal TimeoutCachePolicy(TimeSpan duration)
        {
            this.duration = duration;
            // The expiry counts from construction. A 10-minute duration created at 12:00 expires
            // at 12:10.
            this.expiration = DateTime.Now.Add(duration);
        }

        /// <summary>
        /// Built from an absolute time, duration stays zero, so a reinitialized copy expires at
        /// about the moment it is made.
        /// </summary>
        internal TimeoutCachePolicy(DateTime absoluteExpiration)
        {
            this.expiration = absoluteExpiration;
        }

        internal override CacheValuePolicy CreateReinitializedInstance(object key, object item)
        {
            return new TimeoutCachePolicy(this.duration);
        }

        internal override bool IsValid(CacheEntry entry)
        {
            // The check is strict: at exactly 12:10, the entry above is already invalid.
            return DateTime.Now.CompareTo(this.expiration) < 0;
        }
    }

    /// <summary>
    /// An filesystem change observer policy.
    /// </summary>
    internal class FileDependencyPolicy : CacheValuePolicy
    {
        private readonly FileSystemWatcher watcher;
        private readonly string filename;

        /// <summary>
        /// Valid from creation until the watcher reports the first change, creation, deletion or
        /// rename; it never becomes valid again.
        /// </summary>
        internal FileDependencyPolicy(string filename)
        {
            this.hasChanged = true;
            this.filename = filename;

            FileInfo info = new FileInfo(filename);
            string directory = info.DirectoryName;
            // A path ending in a separator has an empty Name, so the whole directory is watched.
            string file = info.Name;

            // Create new FileSystemWatcher watcher. 
            if (file != "")
            {
                watcher = new FileSystemWatcher(directory, file);
            }
            else
            {
                watcher = new FileSystemWatcher(directory);
            }
            watcher.EnableRaisingEvents = true;

            // Set up the change event handlers.
            watcher.NotifyFilter = NotifyFilters.FileName |
                NotifyFilters.LastWrite | NotifyFilters.CreationTime;


            watcher.Changed += this.OnFileChanged;
            watcher.Created += this.OnFileChanged;
            watcher.Deleted += this.OnFileChanged;
            watcher.Renamed += this.OnFileChanged;
        }

        private bool hasChanged = true;

        internal FileDependencyPolicy()
        {
        }

        internal override CacheValuePolicy CreateReinitializedInstance(object key, object item)
        {
            // The original file path is watched again; only a policy built without a path uses
            // the cached item as the path.
            FileDependencyPolicy policy = new FileDependencyPolicy(this.filename ?? (string)item);
            return policy;
        }

        public override void Dispose()
        {
            this.watcher.Dispose();
        }

        internal override bool IsValid(CacheEntry entry)
        {
            return this.hasChanged;
        }

        private void OnFileChanged(object sender, FileSystemEventArgs e)
        {
            this.hasChanged = false;
        }

        private void OnFileChanged(object sender, RenamedEventArgs e)
        {
            this.hasChanged = false;
        }
    }

    /// <summary>
    /// A policy under which an entry is never valid.
    /// </summary>
    internal class NeverValidPolicy : CacheValuePolicy
    {
        /// <summary>
        /// Forces a reload on every lookup.
        /// </summary>
        internal override bool IsValid(CacheEntry entry)
        {
            return false;
        }

        internal override void Accessed(object key, object item)
        {
        }

        internal override CacheValuePolicy CreateReinitializedInstance(object key, object item)
        {
            return new NeverValidPolicy();
        }

        public override void Dispose()
        {
        }
    }

    /// <summary>
    /// A cache entry.
    /// </summary>
    [Serializable]
    internal class CacheEntry : IDisposable
    {
        private readonly object key;
        private object item;
        private object tag;
        private readonly CacheValuePolicy[] valuePolicies;


        internal CacheEntry(object key, object item, params CacheValuePolicy[] valuePolicies)
        {
            this.key = key;
            this.item = item;
            this.valuePolicies = valuePolicies;
        }

        /// <summary>
        /// The cache key of this entry.
        /// </summary>
        public object GetKey()
        {
            return key;
        }

        /// <summary>
        /// The cache value of this entry.
        /// </summary>
        public object GetItem()
        {
            return item;
        }

        /// <summary>
        /// Sets the cache value of this entry.
        /// </summary>
        public void SetItem(object value)
        {
            item = value;
        }

        /// <summary>
        /// A user supplyable tag.
        /// </summary>
        public object GetTag()
        {
            return tag;
        }

        /// <summary>
        /// Sets the user supplyable tag.
        /// </summary>
        public void SetTag(object value)
        {
            tag = value;
        }

        /// <summary>
        /// The cache policies of this entry.
        /// </summary>
        public CacheValuePolicy[] GetValuePolicies()
        {
            return valuePolicies;
        }

        /// <summary>
        /// Does this entry hold a value? Entries whose data could not be read back
        /// (<see cref="MissingEntry"/>) do not.
        /// </summary>
        public bool HasValue
        {
            get { return item != null; }
        }

        /// <summary>
        /// Are all policies applying to this entry valid?
        /// </summary>
        public bool IsValid()
        {
            // An entry with no policies is always valid. Checking stops at the first invalid
            // policy.
            foreach (CacheValuePolicy policy in valuePolicies)
            {
                if (!policy.IsValid(this))
                {
                    return false;
                }
            }
            return true;
        }


        public void Dispose()
        {
            // The entry owns its policies and disposes all of them, including file watchers.
            foreach (ICacheValuePolicy policy in this.valuePolicies)
            {
                policy.Dispose();
            }
        }

        public override string ToString()
        {
            // Calls IsValid, so the text reflects validity at the moment of the call.
            return "Key: " + this.GetKey() + ", valid: " + this.IsValid();
        }



    }
}
