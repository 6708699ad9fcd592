using System;

namespace Caching
{
    #region Using Directives

    using AldaTec.Diagnostics;

    #endregion

    /// <summary>
    ///  Logger wrapper that creates the configured logger on first use
    ///  and ignores messages while logging is not configured.
    /// </summary>
    internal class DeferredLog : ILog
    {
        /// <summary>
        /// The no operation logger
        /// </summary>
        private static readonly ILog SUPRESSED_LOG = new NullLog();

        /// <summary>
        ///  The underlying logger.
        /// </summary>
        private ILog _internallogger;

        /// <summary>
        /// The name of the class being logged
        /// </summary>
        private String _name;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeferredLog"/> class.
        /// </summary>
        internal DeferredLog(String name)
        {
            // The name is kept only until a real logger has been obtained, because the configured
            // logger cannot be created before logging is configured.
            _name = name;
        }

        /// <summary>
        /// Whether Debug requests are logged.
        /// </summary>
        public bool IsDebugEnabled
        {
            get
            {
                // Before configuration this reports false from the no-operation logger, so guarded
                // callers skip building messages that would be dropped anyway. Once configured, it
                // reports the real logger's setting.
                return GetInternalLogger().IsDebugEnabled;
            }
        }

        /// <summary>
        /// Whether Info requests are logged.
        /// </summary>
        public bool IsInfoEnabled
        {
            get
            {
                return GetInternalLogger().IsInfoEnabled;
            }
        }

        /// <summary>
        /// Whether Warning requests are logged.
        /// </summary>
        public bool IsWarnEnabled
        {
            get
            {
                return GetInternalLogger().IsWarnEnabled;
            }
        }

        /// <summary>
        /// Whether Error requests are logged.
        /// </summary>
        public bool IsErrorEnabled
        {
            get
            {
                return GetInternalLogger().IsErrorEnabled;
            }
        }

        /// <summary>
        /// Whether Fatal requests are logged.
        /// </summary>
        public bool IsFatalEnabled
        {
            get
            {
                return GetInternalLogger().IsFatalEnabled;
            }
        }

        /// <summary>
        /// Requests Debug log.
        /// </summary>
        /// <param name="message">The log message</param>
        public void Debug(object message)
        {
            // Every logging call goes through GetInternalLogger, so a message sent before
            // configuration is dropped rather than queued and is not replayed later.
            GetInternalLogger().Debug(message);
        }

        /// <summary>
        /// Requests Debug log.
        /// </summary>
        /// <param name="format">The log message</param>
        /// <param name="values">The message parameters</param>
        public void Debug(string format, params object[] values)
        {
            // The format string and values are passed on unformatted, so nothing is formatted
            // while the no-operation logger is in use.
            GetInternalLogger().Debug(format, values);
        }

        /// <summary>
        /// Requests Debug log.
        /// </summary>
        /// <param name="message">The log message</param>
        /// <param name="t">The exception</param>
        public void Debug(object message, Exception t)
        {
            GetInternalLogger().Debug(message, t);
        }

        /// <summary>
        /// Requests Debug log.
        /// </summary>
        /// <param name="format">The log message</param>
        /// <param name="t">The exception</param>
        /// <param name="values">The message parameters</param>
        public void Debug(string format, Exception t, params object[] values)
        {
            // The exception is passed on beside the values rather than inside them, so the real
            // logger receives it as the exception argument.
            GetInternalLogger().Debug(format, t, values);
        }

        /// <summary>
        /// Requests Info log.
        /// </summary>
        /// <param name="message">The log message</param>
        public void Info(object message)
        {
            GetInternalLogger().Info(message);
        }

        /// <summary>
        /// Requests Info log.
        /// </summary>
        /// <param name="format">The log message</param>
        /// <param name="values">The message parameters</param>
        public void Info(string format, params object[] values)
        {
            GetInternalLogger().Info(format, values);
        }

        /// <summary>
        /// Requests Info log.
        /// </summary>
        /// <param name="message">The log message</param>
        /// <param name="t">The exception</param>
        public void Info(object message, Exception t)
        {
            GetInternalLogger().Info(message, t);
        }

        /// <summary>
        /// Requests Info log.
        /// </summary>
        /// <param name="format">The log message</param>
        /// <param name="t">The exception</param>
        /// <param name="values">The message parameters</param>
        public void Info(string format, Exception t, params object[] values)
        {
            GetInternalLogger().Info(format, t, values);
        }

        /// <summary>
        /// Requests Warn log.
        /// </summary>
        /// <param name="message">The log message</param>
        public void Warn(object message)
        {
            GetInternalLogger().Warn(message);
        }

        /// <summary>
        /// Requests Warn log.
        /// </summary>
        /// <param name="format">The log message</param>
        /// <param name="values">The message parameters</param>
        public void Warn(string format, params object[] values)
        {
            GetInternalLogger().Warn(format, values);
        }

        /// <summary>
        /// Requests Warn log.
        /// </summary>
        /// <param name="message">The log message</param>
        /// <param name="t">The exception</param>
        public void Warn(object message, Exception t)
        {
            GetInternalLogger().Warn(message, t);
        }

        /// <summary>
        /// Requests Warn log.
        /// </summary>
        /// <param name="format">The log message</param>
        /// <param name="t">The exception</param>
        /// <param name="values">The message parameters</param>
        public void Warn(string format, Exception t, params object[] values)
        {
            GetInternalLogger().Warn(format, t, values);
        }

        /// <summary>
        /// Requests Error log.
        /// </summary>
        /// <param name="message">The log message</param>
        public void Error(object message)
        {
            GetInternalLogger().Error(message);
        }

        /// <summary>
        /// Requests Error log.
        /// </summary>
        /// <param name="format">The log message</param>
        /// <param name="values">The message parameters</param>
        public void Error(string format, params object[] values)
        {
            GetInternalLogger().Error(format, values);
        }

        /// <summary>
        /// Requests Error log.
        /// </summary>
        /// <param name="message">The log message</param>
        /// <param name="t">The exception</param>
        public void Error(object message, Exception t)
        {
            GetInternalLogger().Error(message, t);
        }

        /// <summary>
        /// Requests Error log.
        /// </summary>
        /// <param name="format">The log message</param>
        /// <param name="values">The message parameters</param>
        /// <param name="t">The exception</param>
        public void Error(string format, Exception t, params object[] values)
        {
            // Forwarded without any check, so before configuration even Error messages and their
            // exceptions are discarded.
            GetInternalLogger().Error(format, t, values);
        }

        /// <summary>
        /// Requests Fatal log.
        /// </summary>
        /// <param name="message">The log message</param>
        public void Fatal(object message)
        {
            GetInternalLogger().Fatal(message);
        }

        /// <summary>
        /// Requests Fatal log.
        /// </summary>
        /// <param name="format">The log message</param>
        /// <param name="values">The message parameters</param>
        public void Fatal(string format, params object[] values)
        {
            GetInternalLogger().Fatal(format, values);
        }

        /// <summary>
        /// Requests Fatal log.
        /// </summary>
        /// <param name="message">The log message</param>
        /// <param name="t">The exception</param>
        public void Fatal(object message, Exception t)
        {
            GetInternalLogger().Fatal(message, t);
        }

        /// <summary>
        /// Requests Fatal log.
        /// </summary>
        /// <param name="format">The log message</param>
        /// <param name="t">The exception</param>
        /// <param name="values">The message parameters</param>
        public void Fatal(string format, Exception t, params object[] values)
        {
            // Fatal calls are dropped before configuration in the same way as every other level.
            GetInternalLogger().Fatal(format, t, values);
        }

        /// <summary>
        /// Gets the underlying logger for further access
        /// </summary>
        /// <returns>The configured logger, or a no-operation logger</returns>
        private ILog GetInternalLogger()
        {
            // If logger was already configured, use it
            if (_internallogger != null)
            {
                // Once a real logger is cached, this returns it straight away without asking
                // LogManager again, so every later call costs only this null check.
                return _internallogger;
            }

            // Decide whether logger is allowed to initialize or not
            if (LogManager.IsConfigured)
            {
                // _internallogger is created on demand
                _internallogger = LogManager.GetConfiguration().GetLogger(_name);

                // Now that logger has been created, free resources
                if (_internallogger != null)
                {
                    // Clearing the name is safe only here, after the real logger has been cached,
                    // because the name is never read again once the field is set. If GetLogger
                    // returned null, the name is kept so the next call can try again.
                    _name = null;
                    // The real logger is cached in the field, so it is created at most once per
                    // instance while the cached value stays non-null.
                    return _internallogger;
                }
            }

            // Otherwise Debug/Info/Warn/Error messages will be ignored
            return SUPRESSED_LOG;
        }
    }
}
