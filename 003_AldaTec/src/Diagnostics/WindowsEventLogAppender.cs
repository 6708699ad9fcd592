using System.Diagnostics;

namespace AldaTec.Diagnostics
{
    ///<summary>
    /// Writes log entries to the Windows Event Log.
    ///</summary>
    public class WindowsEventLogAppender : LogAppenderBase
    {
        private readonly string source;

        ///<summary>
        /// Creates a new WindowsEventLogAppender instance. The source is registered in the
        /// Application log if it does not exist yet.
        ///</summary>
        ///<param name="name">Appender name.</param>
        ///<param name="source">Event log source to use</param>
        public WindowsEventLogAppender(string name, string source)
            : base(name)
        {
            this.source = source;
            // Searching for or creating a source can throw without enough rights, and unlike
            // Append the constructor does not catch it.
            if (!EventLog.SourceExists(source))
            {
                EventLog.CreateEventSource(source, "Application");
            }
        }

        ///<summary>
        /// Gets the event log source.
        ///</summary>
        public string Source
        {
            get { return source; }
        }

        ///<summary>
        /// Appends a log entry to the Windows Event Log.
        ///</summary>
        public override void Append(LogEntry entry)
        {
            // Compares enum values, so any level ordered below MinLevel is dropped.
            if (entry.Level < MinLevel)
                return;

            // The formatter is not used here. A null category or message concatenates as empty
            // text.
            string msg = entry.Category + ": " + entry.Message;

            // Any level not matched below is written as Information.
            EventLogEntryType type = EventLogEntryType.Information;
            switch (entry.Level)
            {
                case LogLevel.Info:
                    type = EventLogEntryType.Information;
                    break;
                case LogLevel.Warn:
                    type = EventLogEntryType.Warning;
                    break;
                case LogLevel.Error:
                case LogLevel.Fatal:
                    type = EventLogEntryType.Error;
                    break;
            }

            try
            {
                EventLog.WriteEntry(source, msg, type);
            }
            catch(System.Exception)
            {
                // Write failures are swallowed unless FailOnError is set.
                if (FailOnError)
                    throw;
            }
        }

    }
}
