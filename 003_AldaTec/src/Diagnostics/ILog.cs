using System;

namespace AldaTec.Diagnostics
{
    /// <summary>
    /// Simple logging interface similar to Log4Net, but simplified for server-side object models.
    /// </summary>
    public interface ILog
    {
        //
        // Summary:
        //     Gets a value indicating whether debugging is enabled for this particular context.
        bool IsDebugEnabled { get; }
        //
        // Summary:
        //     Gets a value indicating whether info is enabled for this particular context.
        bool IsInfoEnabled { get; }
        //
        // Summary:
        //     Gets a value indicating whether warn is enabled for this particular context.
        bool IsWarnEnabled { get; }
        //
        // Summary:
        //     Gets a value indicating whether error is enabled for this particular context.
        bool IsErrorEnabled { get; }
        //
        // Summary:
        //     Gets a value indicating whether fatal is enabled for this particular context.
        bool IsFatalEnabled { get; }

        //
        // Summary:
        //     Logs a message object with the Debug level.
        void Debug(object message);
        //
        // Summary:
        //     Logs a formatted message string with the Debug level.
        void Debug(string format, params object[] values);
        //
        // Summary:
        //     Logs a message object with the Debug level including the stack
        //     trace of the Exception passed.
        void Debug(object message, Exception t);
        //
        // Summary:
        //     Logs a formatted message string with the Debug level including
        //     the stack trace of the Exception passed.
        void Debug(string format, Exception t, params object[] values);

        //
        // Summary:
        //     Logs a message object with the Info level.
        void Info(object message);
        //
        // Summary:
        //     Logs a formatted message string with the Info level.
        void Info(string format, params object[] values);
        //
        // Summary:
        //     Logs a message object with the Info level including the stack
        //     trace of the Exception passed.
        void Info(object message, Exception t);
        //
        // Summary:
        //     Logs a formatted message string with the Info level including
        //     the stack trace of the Exception passed.
        void Info(string format, Exception t, params object[] values);

        // Summary:
        //     Logs a message object with the Warn level.
        void Warn(object message);
        //
        // Summary:
        //     Logs a formatted message string with the Warn level.
        void Warn(string format, params object[] values);
        //
        // Summary:
        //     Logs a message object with the Warn level including the stack
        //     trace of the Exception passed.
        void Warn(object message, Exception t);
        //
        // Summary:
        //     Logs a formatted message string with the Warn level including
        //     the stack trace of the Exception passed.
        void Warn(string format, Exception t, params object[] values);

        //
        // Summary:
        //     Logs a message object with the Error level.
        void Error(object message);
        //
        // Summary:
        //     Logs a formatted message string with the Error level.
        void Error(string format, params object[] values);
        //
        // Summary:
        //     Logs a message object with the Error level including the stack
        //     trace of the Exception passed.
        void Error(object message, Exception t);
        //
        // Summary:
        //     Logs a formatted message string with the Error level including
        //     the stack trace of the Exception passed.
        void Error(string format, Exception t, params object[] values);

        // Summary:
        //     Logs a message object with the Fatal level.
        void Fatal(object message);
        //
        // Summary:
        //     Logs a formatted message string with the Fatal level.
        void Fatal(string format, params object[] values);
        //
        // Summary:
        //     Logs a message object with the Fatal level including the stack
        //     trace of the Exception passed.
        void Fatal(object message, Exception t);
        //
        // Summary:
        //     Logs a formatted message string with the Fatal level including
        //     the stack trace of the Exception passed.
        void Fatal(string format, Exception t, params object[] values);
    }
}
