using AldaTec.Collections;

namespace AldaTec.Diagnostics
{
    /// <summary>
    /// Provides memory-based log entries.
    /// </summary>
    public class LogMemoryAppender : LogAppenderBase
    {
        /// <summary>
        /// Holds already formatted strings, so formatter changes affect only later entries.
        /// </summary>
        private readonly StringList data = new StringList();

        /// <summary>
        /// Creates a memory log appender.
        /// </summary>
        /// <param name="name">Name for this appender.</param>
        public LogMemoryAppender( string name ) : base( name )
        {
        }

        /// <summary>
        /// Creates a memory log appender.
        /// </summary>
        /// <param name="name">Name for this appender.</param>
        /// <param name="formatter">Formatter to be used in this appender.</param>
        public LogMemoryAppender( string name, ILogFormatter formatter ) : base( name, formatter )
        {
        }

        /// <summary>
        /// Gets the formatted log message at the given index.
        /// </summary>
        public string this[ int index ]
        {
            get
            {
                return this.data[ index ];
            }
        }

        /// <summary>
        /// Returns the number of log entries in this appender.
        /// </summary>
        public int Count
        {
            get
            {
                return this.data.Count;
            }
        }

        /// <summary>
        /// Clears log entries.
        /// </summary>
        public void Clear()
        {
            this.data.Clear();
        }

        /// <summary>
        /// Appends a log entry.
        /// </summary>
        /// <param name="entry">Log entry to log.</param>
        public override void Append( LogEntry entry )
        {
            // Formats each entry at append time. Entries appended as a batch go through the base
            // class.
            this.data.Add( this.Formatter.Format( entry ) );
        }
    }
}
