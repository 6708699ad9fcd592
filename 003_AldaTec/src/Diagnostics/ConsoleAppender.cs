namespace AldaTec.Diagnostics
{
    using System;

    /// <summary>
    /// Appends log entries to the system console.
    /// </summary>
    public class ConsoleAppender : LogAppenderBase
    {
        /// <summary>
        /// Creates an instance of the console appender.
        /// </summary>
        /// <param name="name">Name of the appender.</param>
        public ConsoleAppender(string name)
            : base(name)
        {
        }

        /// <summary>
        /// Creates an instance of the console appender.
        /// </summary>
        /// <param name="name">Name of the appender.</param>
        /// <param name="formatter">Formatter for the log records.</param>
        public ConsoleAppender(string name, ILogFormatter formatter)
            : base(name, formatter)
        {
        }

        /// <summary>
        /// Appends a new log entry.
        /// </summary>
        /// <param name="entry">Log entry to append.</param>
        public override void Append(LogEntry entry)
        {
            // The entry is formatted once before dispatch. All five levels write to standard
            // output the same way. LogLevel values are flags, so a combined value such as Debug |
            // Info (3) matches no case and writes nothing.
            var message = Formatter.Format(entry);

            switch (entry.Level)
            {
                case LogLevel.Debug:
                    Console.WriteLine(message);
                    break;
                case LogLevel.Info:
                    Console.WriteLine(message);
                    break;
                case LogLevel.Warn:
                    Console.WriteLine(message);
                    break;
                case LogLevel.Error:
                    Console.WriteLine(message);
                    break;
                case LogLevel.Fatal:
                    Console.WriteLine(message);
                    break;
            }
        }
    }
}
