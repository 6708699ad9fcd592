using System;

namespace Caching
{
    #region Using Directives

    using AldaTec.Diagnostics;

    #endregion

    /// <summary>
    ///  No-operation logger. Used when no configured logger is available.
    /// </summary>
    internal class NullLog : ILog
    {
        /// <summary>
        /// Will always return <see langword="false"/>.
        /// </summary>
        public bool IsDebugEnabled
        {
            get
            {
                // Reporting false lets callers that check this before building an expensive
                // message skip that work entirely, since the message would be discarded anyway.
                return false;
            }
        }

        /// <summary>
        /// Will always return <see langword="false"/>.
        /// </summary>
        public bool IsInfoEnabled
        {
            get
            {
                // Always false, matching the empty Info methods, so a guarded caller never formats
                // a message only for it to be dropped.
                return false;
            }
        }

        /// <summary>
        /// Will always return <see langword="false"/>.
        /// </summary>
        public bool IsWarnEnabled
        {
            get
            {
                // Always false, so the flag and the empty Warn methods agree and guarded callers
                // do no work for nothing.
                return false;
            }
        }

        /// <summary>
        /// Will always return <see langword="false"/>.
        /// </summary>
        public bool IsErrorEnabled
        {
            get
            {
                // Always false even for errors; this logger drops every level, and the flag must
                // say so to stay consistent with the empty Error methods.
                return false;
            }
        }

        /// <summary>
        /// Will always return <see langword="false"/>.
        /// </summary>
        public bool IsFatalEnabled
        {
            get
            {
                // Always false, consistent with the empty Fatal methods below, which ignore both
                // the message and any exception passed with it.
                return false;
            }
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Debug(object message)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Debug(string format, params object[] values)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Debug(object message, Exception t)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Debug(string format, Exception t, params object[] values)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Info(object message)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Info(string format, params object[] values)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Info(object message, Exception t)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Info(string format, Exception t, params object[] values)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Warn(object message)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Warn(string format, params object[] values)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Warn(object message, Exception t)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Warn(string format, Exception t, params object[] values)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Error(object message)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Error(string format, params object[] values)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Error(object message, Exception t)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Error(string format, Exception t, params object[] values)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Fatal(object message)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Fatal(string format, params object[] values)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Fatal(object message, Exception t)
        {
        }

        /// <summary>
        /// Performs no operation.
        /// </summary>
        public void Fatal(string format, Exception t, params object[] values)
        {
        }
    }
}
