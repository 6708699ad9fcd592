/*
 * Sends log calls to a single ILogAppender and stamps each entry with this logger's name as its
 * category. Each of the five levels has four overloads: a plain object, a format with values, an
 * object with an exception, and a format with an exception and values. Every overload builds an
 * entry through CreateLogEntry, fills in Message and calls Append. A null message or format makes
 * the call do nothing. The Is*Enabled properties only report the appender's MinLevel; the log
 * methods never check it, so filtering is left to the appender. Exception text comes from
 * FormatException, which adds extra public properties and Data entries, recursing through inner
 * exceptions.
 */
using System;
using System.Diagnostics;
using AldaTec.Diagnostics;
namespace Caching
{
    /// <summary>
    /// An <see cref="ILog"/> implementation that writes to a log appender.
    /// </summary>
    internal class Logger : AldaTec.Diagnostics.ILog
    {
        /// <summary>
        /// Copied into the Category of every entry this logger creates.
        /// </summary>
        private readonly string m_name;
        /// <summary>
        /// The only destination for entries; the logger keeps no level of its own.
        /// </summary>
        private readonly AldaTec.Diagnostics.ILogAppender m_appender;

        /// <summary>Initializes an instance of this class.</summary>
        internal Logger(string name, ILogAppender appender)
        {
            // Both are checked here so that later log calls can use them without null checks.
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (appender == null)
            {
                throw new ArgumentNullException("appender");
            }
            m_name = name;
            m_appender = appender;
        }


        /// <summary>
        /// A level counts as enabled when the appender's MinLevel is at or below it, using the
        /// ordering of the LogLevel values.
        /// </summary>
        public bool IsDebugEnabled { get { return m_appender.MinLevel <= LogLevel.Debug; } }
        public bool IsInfoEnabled { get { return m_appender.MinLevel <= LogLevel.Info; } }
        public bool IsWarnEnabled { get { return m_appender.MinLevel <= LogLevel.Warn; } }
        public bool IsErrorEnabled { get { return m_appender.MinLevel <= LogLevel.Error; } }
        public bool IsFatalEnabled { get { return m_appender.MinLevel <= LogLevel.Fatal; } }


        public void Debug(object message)
        {
            // A null message is dropped silently, with nothing sent to the appender.
            if (message == null)
            {
                return;
            }

            LogEntry entry = CreateLogEntry(LogLevel.Debug);
            entry.Message = message.ToString();
            // Sent whatever the value of IsDebugEnabled, so a caller that wants to skip building
            // costly messages must check that property first.
            this.m_appender.Append(entry);
        }
        public void Debug(string format, params object[] values)
        {
            if (format == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Debug);
            // Without values the format text is used as it is, so Debug("{0}") logs the literal
            // "{0}" and does not fail on the stray braces.
            if (values != null && values.Length > 0)
            {
                entry.Message = Format(format, values);
            }
            else
            {
                entry.Message = format;
            }
            this.m_appender.Append(entry);
        }
        public void Debug(object message, Exception t)
        {
            if (message == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Debug);
            // Exception details go on a new line after the message text.
            entry.Message = message.ToString() + "\r\n" + FormatException(t);
            this.m_appender.Append(entry);
        }
        public void Debug(string format, Exception t, params object[] values)
        {
            if (format == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Debug);
            // Unlike the params-only overload, this one always goes through Format. Called with a
            // placeholder but no values, as in Debug("a {0}", ex), the message becomes "a {0}.
            // Error:" followed by the FormatException text.
            entry.Message = Format(format, values) + "\r\n" + FormatException(t);
            this.m_appender.Append(entry);
        }

        public void Info(object message)
        {
            if (message == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Info);
            entry.Message = message.ToString();
            this.m_appender.Append(entry);
        }
        public void Info(string format, params object[] values)
        {
            if (format == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Info);
            if (values != null && values.Length > 0)
            {
                // Same rule as Debug: values are formatted in only when at least one is given.
                entry.Message = Format(format, values);
            }
            else
            {
                entry.Message = format;
            }
            this.m_appender.Append(entry);
        }
        public void Info(object message, Exception t)
        {
            if (message == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Info);
            entry.Message = message.ToString() + "\r\n" + FormatException(t);
            this.m_appender.Append(entry);
        }
        public void Info(string format, Exception t, params object[] values)
        {
            if (format == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Info);
            // The formatted text comes first, then a line break, then the full exception details
            // from FormatException.
            entry.Message = Format(format, values) + "\r\n" + FormatException(t);
            this.m_appender.Append(entry);
        }

        public void Warn(object message)
        {
            if (message == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Warn);
            entry.Message = message.ToString();
            this.m_appender.Append(entry);
        }
        public void Warn(string format, params object[] values)
        {
            if (format == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Warn);
            if (values != null && values.Length > 0)
            {
                // Formatting errors do not escape here; Format turns them into part of the
                // message.
                entry.Message = Format(format, values);
            }
            else
            {
                entry.Message = format;
            }
            this.m_appender.Append(entry);
        }
        public void Warn(object message, Exception t)
        {
            if (message == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Warn);
            // The exception block ends with its own line break, so the message also ends with one.
            entry.Message = message.ToString() + "\r\n" + FormatException(t);
            this.m_appender.Append(entry);
        }
        public void Warn(string format, Exception t, params object[] values)
        {
            if (format == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Warn);
            entry.Message = Format(format, values) + "\r\n" + FormatException(t);
            this.m_appender.Append(entry);
        }

        public void Error(object message)
        {
            if (message == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Error);
            entry.Message = message.ToString();
            this.m_appender.Append(entry);
        }
        public void Error(string format, params object[] values)
        {
            if (format == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Error);
            if (values != null && values.Length > 0)
            {
                // An argument count that is too small for the placeholders yields the raw format
                // plus the error text, not an exception.
                entry.Message = Format(format, values);
            }
            else
            {
                entry.Message = format;
            }
            this.m_appender.Append(entry);
        }
        public void Error(object message, Exception t)
        {
            if (message == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Error);
            entry.Message = message.ToString() + "\r\n" + FormatException(t);
            this.m_appender.Append(entry);
        }
        public void Error(string format, Exception t, params object[] values)
        {
            if (format == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Error);
            // The Error level is applied through CreateLogEntry; Message is the only field filled
            // in here.
            entry.Message = Format(format, values) + "\r\n" + FormatException(t);
            this.m_appender.Append(entry);
        }

        public void Fatal(object message)
        {
            if (message == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Fatal);
            entry.Message = message.ToString();
            this.m_appender.Append(entry);
        }
        public void Fatal(string format, params object[] values)
        {
            if (format == null)
            {
                return;
            }
            // Fatal entries go through the same single Append call as every other level; nothing
            // here is added for severity.
            LogEntry entry = CreateLogEntry(LogLevel.Fatal);
            if (values != null && values.Length > 0)
            {
                entry.Message = Format(format, values);
            }
            else
            {
                entry.Message = format;
            }
            this.m_appender.Append(entry);
        }
        public void Fatal(object message, Exception t)
        {
            if (message == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Fatal);
            entry.Message = message.ToString() + "\r\n" + FormatException(t);
            this.m_appender.Append(entry);
        }
        public void Fatal(string format, Exception t, params object[] values)
        {
            if (format == null)
            {
                return;
            }
            LogEntry entry = CreateLogEntry(LogLevel.Fatal);
            // Same layout as the other exception overloads: the formatted message, a line break,
            // then the exception block.
            entry.Message = Format(format, values) + "\r\n" + FormatException(t);
            this.m_appender.Append(entry);
        }

        /// <summary>
        /// Sets only the level and category; each caller fills in Message before appending.
        /// </summary>
        private LogEntry CreateLogEntry(LogLevel level)
        {
            LogEntry entry = new LogEntry(level);
            entry.Category = this.m_name;
            return entry;
        }

        private static string Format(string format, params object[] values)
        {
            try
            {
                // Only FormatException is caught. For example, Format("x {1}", "a") returns "x
                // {1}. Error:" followed by the exception's message.
                return string.Format(format, values);
            }
            catch (FormatException e)
            {
                return format + ". Error:" + e.Message;
            }
        }

        private static string FormatException(Exception e)
        {
            // Exception.ToString supplies the type, message and stack trace, including inner
            // exceptions. The extra-properties header is added only when GetObjectInfo finds
            // something.
            string extendedInfo = e.ToString() + "\r\n";
            string info = GetObjectInfo(e);
            if (!string.IsNullOrEmpty(info))
            {
                extendedInfo += "----------------------- Exception Properties -----------------------\r\n";
                extendedInfo += info;
            }
            return extendedInfo;
        }

        private static string GetObjectInfo(Exception e)
        {
            string str = "";
            // Every public property of the exception's runtime type, so Source, HelpLink and
            // HResult, as well as properties added by subclasses, are listed when they are not
            // empty.
            System.Reflection.PropertyInfo[] pInfo = e.GetType().GetProperties();
            foreach (System.Reflection.PropertyInfo p in pInfo)
            {
                // Don't want to get info on the standard Exception properties... just the extended ones!
                if (p.Name == "Message")
                    continue;
                if (p.Name == "Data")
                    continue;
                if (p.Name == "StackTrace")
                    continue;
                if (p.Name == "InnerException")
                    continue;

                // Read with no index arguments, for each property not skipped above.
                object o = p.GetValue(e, null);

                if (o != null)
                {
                    string val = o.ToString();
                    // Values that are null or print as an empty string are skipped, so such
                    // properties add no line.
                    if (val != "")
                        str += "  " + p.Name + ": " + val + "\r\n";
                }
            }

            if (e.Data != null)
            {
                if (e.Data.Count > 0)
                {
                    // Each non-null Data value is added as an indented "key: value" line after the
                    // property lines.
                    foreach (string key in e.Data.Keys)
                    {
                        object o = e.Data[key];

                        if (o != null)
                        {
                            str += "  " + key + ": " + e.Data[key].ToString() + "\r\n";
                        }
                    }
                }
            }

            // Now process the InnerException
            string returnStr = "";

            // The type header and the step into InnerException happen only when this exception
            // produced at least one line. An outer exception with nothing extra therefore ends the
            // walk, and its inner exception still appears only through ToString.
            if (str != "")
            {
                // Add a header...
                returnStr = e.GetType().FullName + "\r\n";

                returnStr += str;
                // Each inner exception adds its own block with its own type-name header below its
                // parent's lines.
                if (e.InnerException != null)
                    returnStr += GetObjectInfo(e.InnerException);
            }       

            return returnStr;
        }
    }
}
