using System;
using System.Resources;
using System.Web;
using AldaTec.Licensing;
using AldaTec.Collections;
using AldaTec.Collections.Generic;

namespace AldaTec.Diagnostics
{
    /// <summary>
    /// A thread safe wrapper around another log appender.
    /// </summary>
    public sealed class SynchronizedLogAppender : ILogAppender
    {
        #region LogAppender Members

        /// <summary>
        /// Creates a new synchronized log appender that wraps the specified one.
        /// </summary>
        /// <param name="wrappee">The log appender to wrap.</param>
        public SynchronizedLogAppender(ILogAppender wrappee)
        {
            // wrappee must not be null, because every member dereferences it.
            appender = wrappee;
        }

        /// <summary>
        /// Gets the name of this appender; defers to wrapped instance.
        /// </summary>
        public string Name
        {
            get
            {
                // Name is read without the lock; only the level properties and Append are
                // serialized.
                return appender.Name;
            }
        }

        /// <summary>
        /// Gets the minimum log level of this appender.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the specified log
        /// level does not define a valid range in conjunction with the <see cref="MaxLevel"/>
        /// property.</exception>
        public LogLevel MinLevel
        {
            get
            {
                // This locks on the wrapper instance itself, so outside code locking the same
                // object also waits. Calls made straight to the wrapped appender bypass this lock.
                lock (this)
                {
                    return appender.MinLevel;
                }
            }
            set
            {
                lock (this)
                {
                    // Each level property locks on its own. Changing both MinLevel and MaxLevel is
                    // two steps, and another thread can observe the state between them.
                    appender.MinLevel = value;
                }
            }
        }

        /// <summary>
        /// Gets the maximum log level of this appender.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if the specified log
        /// level does not define a valid range in conjunction with the <see cref="MinLevel"/>
        /// property.</exception>
        public LogLevel MaxLevel
        {
            get
            {
                lock (this)
                {
                    return appender.MaxLevel;
                }
            }
            set
            {
                lock (this)
                {
                    appender.MaxLevel = value;
                }
            }
        }

        /// <summary>
        /// Exclusively defers logging a log entry to the wrapped log appender.
        /// </summary>
        /// <param name="entry">The log entry to log.</param>
        public void Append(LogEntry entry)
        {
            lock (this)
            {
                // If the wrapped appender throws, the lock statement still releases the lock.
                appender.Append(entry);
            }
        }

        /// <summary>
        /// Exclusively defers logging a log entry list to the wrapped log appender.
        /// </summary>
        /// <param name="entries">The log entry list to log.</param>
        public void Append(LogEntryList entries)
        {
            lock (this)
            {
                appender.Append(entries);
            }
        }

        readonly ILogAppender appender;

        #endregion
    }
}
