namespace Caching
{
    using AldaTec.Diagnostics;

    /// <summary>
    /// Internal null log appender. Doesn't log anything.
    /// </summary>
    internal class NullLogAppender : ILogAppender
    {
        /// <summary>
        /// Initializes a null appender.
        /// </summary>
        internal NullLogAppender()
        {
        }

        /// <summary>
        /// Gets the name of this appender.
        /// </summary>
        public string Name
        {
            get
            {
                return "NullAppender";
            }
        }

        /// <summary>
        /// Gets the minimum log level of this appender; returns fatal.
        /// </summary>
        public LogLevel MinLevel
        {
            get
            {
                // Min and max are both Fatal, so the declared range is the single Fatal level.
                return LogLevel.Fatal;
            }
            // Assignments are ignored, and reading back after a set still gives Fatal. Append
            // drops entries even at Fatal level.
            set
            {
                // nothing
            }
        }

        /// <summary>
        /// Gets the maximum log level of this appender; returns fatal.
        /// </summary>
        public LogLevel MaxLevel
        {
            get
            {
                return LogLevel.Fatal;
            }
            set
            {
                // nothing
            }
        }

        /// <summary>
        /// Discards a log entry.
        /// </summary>
        /// <param name="entry">The log entry to log.</param>
        public void Append(LogEntry entry)
        {
            // nothing
        }

        /// <summary>
        /// Discards a log entry list.
        /// </summary>
        /// <param name="entries">The log entry list to log.</param>
        public void Append(LogEntryList entries)
        {
            // nothing
        }
    }
}
