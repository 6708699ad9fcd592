using AldaTec.Collections;

namespace AldaTec.Diagnostics
{
    ///<summary>
    /// Stores all entries in an in-memory list.
    /// Useful during debugging, or after e.g. creating email body text with the formatted log entries.
    ///</summary>
    public class LogMemoryAppender : LogAppenderBase
    {
        /// <summary>
        /// Holds text already formatted, so a later change of formatter does not alter stored
        /// lines. Only Clear removes lines.
        /// </summary>
        private readonly StringList entries = new StringList();

        ///<summary>
        /// Creates a new LogMemoryAppender instance.
        /// </summary>
        /// <param name="name">Appender name.</param>
        public LogMemoryAppender(string name)
            : base(name)
        {
        }

        ///<summary>
        /// Creates a new LogMemoryAppender instance.
        /// </summary>
        /// <param name="name">Appender name.</param>
        ///<param name="formatter">Formatter to use.</param>
        public LogMemoryAppender(string name, ILogFormatter formatter)
            : base(name, formatter)
        {
        }

        ///<summary>
        /// Count of entries currently in memory.
        ///</summary>
        public int Count
        {
            get { return entries.Count; }
        }

        ///<summary>
        /// Gets an entry by index.
        ///</summary>
        public string this[int index]
        {
            get { return entries[index]; }
        }

        ///<summary>
        /// Clears the list.
        ///</summary>
        public void Clear()
        {
            entries.Clear();
        }

        ///<summary>
        /// Appends a log entry.
        ///</summary>
        public override void Append(LogEntry entry)
        {
            // Formatting happens once, here; the indexer returns the stored string unchanged.
            entries.Add(Formatter.Format(entry));
        }

    }
}
