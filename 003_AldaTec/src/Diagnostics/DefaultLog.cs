namespace AldaTec.Diagnostics
{
    using System;

    /// <summary>
    /// Default logger (stub).
    /// </summary>
    internal class DefaultLog : AldaTec.Diagnostics.ILog
    {
        /// <summary>
        /// Flag to be emitted (supression of debugging).
        /// </summary>
        public bool IsDebugEnabled
        {
            // Every level reports disabled and every logging method in this class has an empty
            // body. Callers that check these flags before formatting skip building messages.
            // Format strings, values and exceptions passed to the methods are ignored, and no call
            // produces output or throws.
            get { return false; }
        }

        /// <summary>
        /// Flag to be emitted (supression of information).
        /// </summary>
        public bool IsInfoEnabled
        {
            // Info is reported disabled, matching its empty overloads.
            get { return false; }
        }

        /// <summary>
        /// Flag to be emitted (supression of warnings).
        /// </summary>
        public bool IsWarnEnabled
        {
            // Warn is reported disabled, matching its empty overloads.
            get { return false; }
        }

        /// <summary>
        /// Flag to be emitted (supression of errors).
        /// </summary>
        public bool IsErrorEnabled
        {
            // Errors are reported disabled too, so even Error calls are discarded.
            get { return false; }
        }

        /// <summary>
        /// Flag to be emitted (supression of fatal/abort).
        /// </summary>
        public bool IsFatalEnabled
        {
            // Fatal is reported disabled as well, so no level is ever reported as enabled.
            get { return false; }
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="message">Log message.</param>
        public void Debug(object message)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="values">Values.</param>
        public void Debug(string format, params object[] values)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="message">Log message.</param>
        /// <param name="t">Exception/Error.</param>
        public void Debug(object message, Exception t)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="t">Exception/Error.</param>
        /// <param name="values">Values.</param>
        public void Debug(string format, Exception t, params object[] values)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="message">Log message.</param>
        public void Info(object message)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="values">Values.</param>
        public void Info(string format, params object[] values)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="message">Log message.</param>
        /// <param name="t">Exception/Error</param>
        public void Info(object message, Exception t)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="t">Exception/Error.</param>
        /// <param name="values">Values.</param>
        public void Info(string format, Exception t, params object[] values)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="message">Log message.</param>
        public void Warn(object message)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="values">Values.</param>
        public void Warn(string format, params object[] values)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="message">Log message.</param>
        /// <param name="t">Exception/Error.</param>
        public void Warn(object message, Exception t)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="t">Exception/Error.</param>
        /// <param name="values">Values.</param>
        public void Warn(string format, Exception t, params object[] values)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="message">Log message.</param>
        public void Error(object message)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="values">Values.</param>
        public void Error(string format, params object[] values)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="message">Log message.</param>
        /// <param name="t">Exception/Error.</param>
        public void Error(object message, Exception t)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="t">Exception/Error.</param>
        /// <param name="values">Values.</param>
        public void Error(string format, Exception t, params object[] values)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="message">Log message.</param>
        public void Fatal(object message)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="values">Values.</param>
        public void Fatal(string format, params object[] values)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="message">Log message.</param>
        /// <param name="t">Exception/Error.</param>
        public void Fatal(object message, Exception t)
        {
        }

        /// <summary>
        /// Placeholder (stub).
        /// </summary>
        /// <param name="format">Format.</param>
        /// <param name="t">Exception/Error.</param>
        /// <param name="values">Values.</param>
        public void Fatal(string format, Exception t, params object[] values)
        {
        }
    }
}
