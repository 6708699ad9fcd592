namespace AldaTec.Diagnostics
{
    using System;
    using AldaTec.Diagnostics;

    /// <summary>
    /// Represents a combiner (a.k.a "composite appender") that appends log entries to the multiple underlying
    /// other appenders.
    /// </summary>
    internal sealed class CompositeAppender : ILogAppender, IDisposable
    {
        private LogAppenderList _appenders;

        /// <summary>
        /// Both caches fill on first read. The setters discard the given value and only clear the
        /// cache, so the next read recomputes it from the appenders.
        /// </summary>
        private LogLevel? _cachedMinLevel;

        private LogLevel? _cachedMaxLevel;

        /// <summary>
        /// Construtor that takes the required array of appenders.
        /// </summary>
        /// <param name="appenders">Array of log appenders.</param>
        internal CompositeAppender(LogAppenderList appenders)
        {
            _appenders = appenders;
        }

        /// <summary>
        /// Name of the appender.
        /// </summary>
        public string Name
        {
            get { return "CompositeLogAppender"; }
        }

        /// <summary>
        /// Lowest log level for which this appender will actually write messages into the underlying logging framework.
        /// </summary>
        public LogLevel MinLevel
        {
            get
            {
                // Lowest MinLevel among the appenders. With an empty list the cache stays null and
                // .Value throws InvalidOperationException.
                if (_cachedMinLevel == null)
                {
                    foreach (var appender in _appenders)
                    {
                        if (_cachedMinLevel == null || appender.MinLevel < _cachedMinLevel)
                        {
                            _cachedMinLevel = appender.MinLevel;
                        }
                    }
                }

                return _cachedMinLevel.Value;
            }

            set { _cachedMinLevel = null; }
        }

        /// <summary>
        /// Highest log level for which this appender will actually write messages into the underlying logging framework.
        /// </summary>
        public LogLevel MaxLevel
        {
            get
            {
                if (_cachedMaxLevel == null)
                {
                    foreach (var appender in _appenders)
                    {
                        // Highest MaxLevel among the appenders, with the same empty-list behaviour
                        // as MinLevel.
                        if (_cachedMaxLevel == null || appender.MaxLevel > _cachedMaxLevel)
                        {
                            _cachedMaxLevel = appender.MaxLevel;
                        }
                    }
                }

                return _cachedMaxLevel.Value;
            }

            set { _cachedMaxLevel = null; }
        }

        /// <summary>
        /// Appends a log entry to the underling appenders.
        /// </summary>
        /// <param name="entry">Log entry.</param>
        public void Append(LogEntry entry)
        {
            // Every appender gets the entry in list order with no level filtering here. An
            // exception from one appender stops the rest.
            var n = _appenders.Count;
            for (var i = 0; i < n; i++)
            {
                _appenders[i].Append(entry);
            }
        }

        /// <summary>
        /// Appends a series of log entries as a unit of work to the underling appenders.
        /// </summary>
        /// <param name="entries">Log entries.</param>
        public void Append(LogEntryList entries)
        {
            var n = _appenders.Count;
            for (var i = 0; i < n; i++)
            {
                _appenders[i].Append(entries);
            }       
        }

        /// <summary>
        /// Disposes underlying appender objects.
        /// </summary>
        public void Dispose()
        {
            // Each appender is disposed in list order.
            foreach (var appender in _appenders)
            {
                appender.Dispose();
            }
        }
    }
}
