namespace AldaTec.Diagnostics
{

    /// <summary>
    /// Represents a base class for the concrete log appenders.
    /// </summary>
    public class LogAppenderBase : ILogAppender
    {
        /// <summary>
        /// Constructor that takes the required name and the default formatter.
        /// </summary>
        /// <param name="name">Name of the appender, e.g. the same as a "category" or "namespace" of the underlying logging framework.</param>
        protected LogAppenderBase(string name) : this(name, new LogFormatter())
        {
        }

        /// <summary>
        /// Constructor that takes the required name and the specified formatter.
        /// </summary>
        /// <param name="name">Name of the appender, e.g. the same as a "category" or "namespace" of the underlying logging framework.</param>
        /// <param name="formatter">Formatter for the log records.</param>
        protected LogAppenderBase(string name, ILogFormatter formatter)
        {
            // Name can only be set here; its setter is private.
            Name = name;
            // MinLevel and MaxLevel are not set here, so they start at 0, which is below Debug (1)
            // and matches no LogLevel member.
            Formatter = formatter;
        }

        #region Public Properties

        /// <summary>
        /// Name of the appender.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Log formatter for this appender.
        /// </summary>
        public ILogFormatter Formatter { get; set; }

        /// <summary>
        /// Gets or sets the lowest logging priority for which this appender will actually write messages into the underlying logging framework.
        /// </summary>
        public LogLevel MinLevel { get; set; }

        /// <summary>
        /// Gets or sets the highest logging priority for which this appender will actually write messages into the underlying logging framework.
        /// </summary>
        public LogLevel MaxLevel { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Appends a log entry: the method is a noop implementation of the empty method that is implemented
        /// by the derived classes.
        /// </summary>
        /// <param name="entry">Log entry to append.</param>
        public virtual void Append(LogEntry entry)
        {
        }

        /// <summary>
        /// Appends a batch of log entries into the logging framework.
        /// </summary>
        /// <remarks>
        /// This is a default implementation that loops all entries and calls Append() method. This
        /// method intentionally does not contain any error handling.
        /// </remarks>
        /// <param name="entries">Batch of log entries.</param>
        public void Append(LogEntryList entries)
        {
            // Not virtual: the batch is routed to the virtual single-entry Append, so derived
            // classes only override that method. Count is read once, and an exception from one
            // entry skips the rest of the batch.
            var n = entries.Count;
            for (var i = 0; i < n; i++)
            {
                Append(entries[i]);
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public virtual void Dispose()
        {
        }

        #endregion
    }
}
