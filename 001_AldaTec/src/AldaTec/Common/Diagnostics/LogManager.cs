/*
 * Formats log entries as text lines, writes them to files and hands out loggers from a single
 * process-wide configuration. PatternFormatter parses its pattern once, in the constructor, into a
 * list of parts. Format then renders each part against an entry and joins the results, with
 * optional space padding per part. LogManager keeps the configuration in a static field; Configure
 * sets it once and ShutDown clears it and disposes the appenders. LogAppenderBase holds each
 * appender's name, level range, error policy and formatter, which defaults to a PatternFormatter
 * with the default pattern. LogFileAppender formats entries with that formatter and appends them
 * to a file, retrying on IOException.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;

using Caching;

namespace AldaTec.Diagnostics
{
    /// <summary>
    /// Provides pattern-based formating of log entries.
    /// 
    /// The following patterns are supported:
    /// %time(format) The time of the log entry, formatted with the given format (default "s").
    /// %process      Name of the process in which the log-method was called.
    /// %thread       Name of the thread in which the log-method was called.
    /// %user         Name of the user that owns the thread in which the log-method was called.
    /// %source       The name of the category in which the log-method was called.
    /// %level        Name of the log-level corresponding to the method called (eg. Debug, Fatal, etc.)
    /// %message      The message sent to the log.
    /// </summary>
    public class PatternFormatter : ILogFormatter
    {
        /// <summary>
        /// Parsed pattern in output order, built once in the constructor, so Format does no
        /// parsing.
        /// </summary>
        private readonly FormatPart[] parts;
        /// <summary>
        /// Constructs a PatternFormatter with a default pattern of the form "%time(s),%time(fff)  %15:process %25:thread %12:user %80:source %10:level %message"
        /// </summary>
        public PatternFormatter()
        {
            // Renders the sortable time to the second, a comma and the milliseconds. Process,
            // thread, user and source follow, padded on the right to 15, 25, 12 and 80 characters,
            // then the level padded to 10, then the message.
            this.parts = DeconstructPattern("%time(s),%time(fff)  %15:process %25:thread %12:user %80:source %10:level %message");
        }
        /// <summary>
        /// Constructs a PatternFormatter with a specified pattern.
        /// </summary>
        /// <param name="pattern">The pattern of the formatter.</param>
        public PatternFormatter(string pattern)
        {
            // A malformed pattern throws LogException here, at construction, not later in Format.
            this.parts = DeconstructPattern(pattern);
        }
        /// <summary>
        /// Generates a string from a log entry, filled in according to the pattern of the formatter.
        /// 
        /// Notice, see PatternFormatter class for details on the specific patterns.
        /// </summary>
        /// <param name="entry">The log entry containing the data to fill in the pattern with when formatting.</param>
        /// <returns>The resulting string.</returns>
        public string Format(LogEntry entry)
        {
            AldaTec.Text.StringBuffer sb = new AldaTec.Text.StringBuffer(250);

            // Parts are rendered in pattern order; a part that renders null or empty adds nothing.
            for (int i = 0; i < parts.Length; ++i)
            {
                string s = parts[i].Render(entry);
                if (!String.IsNullOrEmpty(s))
                    sb.Append(s);
            }

            return sb.ToString();
        }
        /// <summary>
        /// Scans the pattern once. Text outside parameters collects in buffer and becomes a
        /// LiteralPart at the next '%' or at the end. After a '%', characters collect in phase
        /// until one that validParamChar accepts ends the parameter. Example: "%5:level - %message"
        /// yields a level part with alignment 5, the literal " - " and a message part.
        /// </summary>
        private FormatPart[] DeconstructPattern(string pattern)
        {
            PatternList logBlocks = new PatternList();

            string phase = null;
            string buffer = "";

            for (int i = 0; i < pattern.Length; )
            {
                char ch = pattern[i++];
                // Inside a parameter, letters, digits, '(', ')', '-' and ':' extend it and any
                // other character ends it. A time option may use only those characters, so
                // "%time(HH.mm)" stops at the '.' and throws for the missing ')'.
                if (phase != null)
                {
                    if (validParamChar(ch))
                    {
                        logBlocks.Add(makeBlockFromParameter(phase));
                        phase = null;
                        // Steps back so the terminating character is read again outside the
                        // parameter, where it becomes literal text or starts the next parameter.
                        --i;
                    }
                    else
                        phase += ch;

                    // A parameter that runs to the end of the pattern has no terminator, so it is
                    // added here. After a step back, i is below the length, so no parameter is
                    // added twice.
                    if (i == pattern.Length)
                        logBlocks.Add(makeBlockFromParameter(phase));
                }
                else if (ch == '%')
                {
                    // Flushes pending literal text before the parameter so the parts keep pattern
                    // order.
                    if (buffer != "")
                    {
                        logBlocks.Add(new LiteralPart(buffer));
                        buffer = "";
                    }
                    phase = "";
                }
                else
                {
                    buffer += ch;
                }
            }

            if (buffer != "")
                logBlocks.Add(new LiteralPart(buffer));

            return logBlocks.ToArray();
        }
        /// <summary>
        /// Splits an id such as "-12:time(fff)" into alignment, name and option. Here firstBracket
        /// is 8, so command becomes "-12:time" and the option "fff". The prefix loop then reads
        /// "-12", stops at ':', sets alignment to -12 and cuts command to "time". The name is
        /// matched case-insensitively.
        /// </summary>
        private FormatPart makeBlockFromParameter(string id)
        {
            string command = id;
            string optionArg = null;

            int firstBracket = id.IndexOf('(');
            if (firstBracket > 0)
            {
                command = id.Substring(0, firstBracket);
                int lastBracket = id.IndexOf(')');
                // IndexOf finds the first ')', which must also be the last character, so
                // "time(a)b" and options containing ')' are rejected.
                if (lastBracket == -1 || lastBracket < id.Length - 1)
                    throw new LogException("Syntax error in log pattern, expected a closing bracket ')'.");
                optionArg = id.Substring(firstBracket + 1, lastBracket - firstBracket - 1);
            }

            int alignment = 0;
            string prefix = "";
            // Reads a leading run of digits and '-' as the alignment, and that prefix must be
            // followed by ':'. With no prefix, alignment stays 0, which means no padding.
            for (int i = 0; i < id.Length; )
            {
                char ch = id[i++];
                if (ch == '-' || (ch >= '0' && ch <= '9'))
                    prefix += ch;
                else
                {
                    if (prefix != "")
                    {
                        // Must've been an all-numeric prefix: '%12' or '%-12', for example.
                        if (ch != ':')
                            throw new LogException("Syntax error in log pattern, expected ':'.");
                        // TryParse leaves alignment at 0 for a prefix that is not a number, such
                        // as "--" or "1-2", so such a prefix is accepted and gives no padding.
                        int.TryParse(prefix, out alignment);
                        // Drops the prefix and its ':' from the name; the loop only builds a
                        // prefix from the very start of the id.
                        command = command.Substring(prefix.Length + 1);
                    }
                    break;
                }
            }

            // Any other name throws, including the empty name that "%%" or a '%' followed by a
            // space produces.
            switch (command.ToLower())
            {
                case "time":
                    return new TimePart(alignment, optionArg);
                case "process":
                    return new ProcessPart(alignment);
                case "thread":
                    return new ThreadPart(alignment);
                case "user":
                    return new UserPart(alignment);
                case "source":
                    return new SourcePart(alignment);
                case "level":
                    return new LevelPart(alignment);
                case "message":
                    return new MessagePart(alignment);
                default:
                    throw new LogException("Unrecognized log pattern parameter '" + id + "'");
            }
        }
        /// <summary>
        /// Returns true for a character that ends a parameter: anything other than an ASCII letter,
        /// a digit, a parenthesis, '-' or ':'.
        /// </summary>
        private bool validParamChar(char ch)
        {
            if (ch >= 'a' && ch <= 'z')
                return false;
            if (ch >= 'A' && ch <= 'Z')
                return false;
            if (ch >= '0' && ch <= '9')
                return false;

            if (ch == '(' || ch == ')')
                return false;
            if (ch == '-' || ch == ':')
                return false;
            
            return true;
        }
        /// <summary>
        /// Plain list of parts; ToArray copies them into the formatter's parts array.
        /// </summary>
        private class PatternList : System.Collections.Generic.List<FormatPart>
        {
        }
        /// <summary>
        /// Base of every pattern part: subclasses supply the raw text in DoFormat, and Render pads
        /// it to the column width the alignment gives.
        /// </summary>
        private abstract class FormatPart
        {
            private readonly int wantedAlignment;

            protected FormatPart(int alignment)
            {
                this.wantedAlignment = alignment;
            }

            protected abstract string DoFormat(LogEntry entry);

            /// <summary>
            /// A negative alignment right-aligns by padding on the left, and a positive one
            /// left-aligns by padding on the right. Text already at least as long as the width is
            /// returned unchanged, never cut. Example: alignment 6 turns "Info" into "Info  ", and
            /// alignment -6 turns it into "  Info".
            /// </summary>
            internal string Render(LogEntry entry)
            {
                string s = DoFormat(entry);

                if (wantedAlignment < 0 && s.Length < -wantedAlignment)
                {
                    AldaTec.Text.StringBuffer buffer = new AldaTec.Text.StringBuffer(-wantedAlignment);

                    int tabs = -wantedAlignment - s.Length;
                    for (int i = 0; i < tabs; ++i)
                        buffer.Append(' ');
                    buffer.Append(s);

                    s = buffer.ToString();
                }
                else if (wantedAlignment > 0 && s.Length < wantedAlignment)
                {
                    AldaTec.Text.StringBuffer buffer = new AldaTec.Text.StringBuffer(wantedAlignment);

                    buffer.Append(s);
                    int blanks = wantedAlignment - s.Length;
                    for (int i = 0; i < blanks; ++i)
                        buffer.Append(' ');

                    s = buffer.ToString();
                }

                return s;
            }

        }
        /// <summary>
        /// Fixed text between parameters; its alignment is 0, so Render returns it unchanged.
        /// </summary>
        private class LiteralPart : FormatPart
        {
            private readonly string text;

            internal LiteralPart(string text) : base(0)
            {
                this.text = text;
            }

            protected override string DoFormat(LogEntry entry)
            {
                return text;
            }
        }
        /// <summary>
        /// Uses the option as a DateTime format string, or "s" (sortable, to the second) when the
        /// option is absent or empty. A format DateTime rejects throws FormatException when an
        /// entry is formatted, not when the pattern is parsed.
        /// </summary>
        private class TimePart : FormatPart
        {
            private readonly string option;

            internal TimePart(int alignment, string option) : base(alignment)
            {
                this.option = option;
            }

            protected override string DoFormat(LogEntry entry)
            {
                if (!String.IsNullOrEmpty(this.option))
                {
                    DateTime threadUnsafeDT = entry.Timestamp;
                    return threadUnsafeDT.ToString(option);
                }
                else
                    return entry.Timestamp.ToString("s");
            }
        }
        private class ProcessPart : FormatPart
        {
            internal ProcessPart(int alignment) : base(alignment) {}

            protected override string DoFormat(LogEntry entry)
            {
                return entry.Process;
            }
        }
        private class ThreadPart : FormatPart
        {
            internal ThreadPart(int alignment) : base(alignment) { }

            protected override string DoFormat(LogEntry entry)
            {
                return entry.Thread;
            }
        }
        private class UserPart : FormatPart
        {
            internal UserPart(int alignment) : base(alignment) { }

            protected override string DoFormat(LogEntry entry)
            {
                return entry.User;
            }
        }
        private class SourcePart : FormatPart
        {
            internal SourcePart(int alignment) : base(alignment) { }

            protected override string DoFormat(LogEntry entry)
            {
                return entry.Category;
            }
        }
        private class LevelPart : FormatPart
        {
            internal LevelPart(int alignment) : base(alignment) { }

            protected override string DoFormat(LogEntry entry)
            {
                // The enum member name of the level, for example "Fatal".
                return entry.Level.ToString();
            }
        }
        private class MessagePart : FormatPart
        {
            internal MessagePart(int alignment) : base(alignment) { }

            protected override string DoFormat(LogEntry entry)
            {
                return entry.Message;
            }
        }
    }

    /// <summary>
    /// Hands out loggers from the configured log configuration.
    /// </summary>
    public static class LogManager
    {
        /// <summary>
        /// Null until Configure runs and again after ShutDown.
        /// </summary>
        private static ILogConfiguration configuration;

        /// <summary>
        /// Asks the configuration first. When logging is unconfigured, or the configuration returns
        /// null for the name, a DeferredLog with that name is returned instead, so the result is
        /// never null.
        /// </summary>
        public static ILog GetLogger(string name)
        {
            ILog logger = null;
            if (configuration != null)
                logger = configuration.GetLogger(name);

            if (logger == null)
                logger = new DeferredLog(name);

            return logger;
        }

        /// <summary>
        /// Names the logger after the type's full name, namespace included.
        /// </summary>
        public static ILog GetLogger(Type type)
        {
            return GetLogger(type.FullName);
        }

        /// <summary>
        /// Frame 0 is this method and frame 1 is its caller, so the logger is named after the type
        /// that declares the calling method. Called through another helper method, it would name
        /// the helper's type instead.
        /// </summary>
        public static ILog GetLogger()
        {
            StackTrace trace = new StackTrace();
            StackFrame frame = trace.GetFrame(1);
            return GetLogger(frame.GetMethod().DeclaringType);
        }

        /// <summary>
        /// Locks on the LogManager type so two calls cannot both install a configuration. A second
        /// call before ShutDown throws LogException. Initialize runs inside the lock, after the
        /// field is set.
        /// </summary>
        public static void Configure(ILogConfiguration config)
        {
            lock (typeof(LogManager))
            {
                if (configuration != null)
                    throw new LogException("Logging has already been configured.");

                configuration = config;
                config.Initialize();
            }
        }

        /// <summary>
        /// Does nothing when logging is unconfigured, and the change is not kept for a later
        /// Configure.
        /// </summary>
        public static void SetLogLevel(string appenderName, LogLevel min, LogLevel max)
        {
            if (configuration != null)
                configuration.SetLogLevel(appenderName, min, max);
        }

        public static bool IsConfigured
        {
            get
            {
                lock (typeof(LogManager))
                {
                    return configuration != null;
                }
            }
        }

        /// <summary>
        /// Releases the appenders of the current configuration (a buffered appender writes what it
        /// still holds) and leaves logging unconfigured, so that it may be configured again.
        /// </summary>
        public static void ShutDown()
        {
            // The field is cleared first. Appenders are disposed only when the configuration is a
            // LogConfiguration, and any other configuration is simply dropped. Appenders that are
            // not IDisposable are skipped.
            lock (typeof(LogManager))
            {
                LogConfiguration config = configuration as LogConfiguration;
                configuration = null;
                if (config != null)
                {
                    foreach (ILogAppender appender in config.Appenders)
                    {
                        IDisposable disposable = appender as IDisposable;
                        if (disposable != null)
                            disposable.Dispose();
                    }
                }
            }
        }

        internal static ILogConfiguration GetConfiguration()
        {
            return configuration;
        }
    }

    /// <summary>
    /// Base class of log appenders, holding name, level range, error policy and formatter.
    /// </summary>
    public abstract class LogAppenderBase : ILogAppender, IDisposable
    {
        private readonly string name;
        private LogLevel minLevel;
        private bool failOnError;
        private ILogFormatter formatter;
        /// <summary>
        /// Raised after MinLevel or MaxLevel changes to a different value; setting the current
        /// value raises nothing.
        /// </summary>
        public EventHandler LogLevelChanged;

        public abstract void Append(LogEntry entry);

        /// <summary>
        /// Upper bound of the level range, Fatal unless set; minLevel starts at LogLevel's default
        /// value.
        /// </summary>
        private LogLevel maxLevel = LogLevel.Fatal;

        protected LogAppenderBase(string name)
        {
            this.name = name;
            formatter = new PatternFormatter();
        }

        protected LogAppenderBase(string name, ILogFormatter formatter)
        {
            this.name = name;
            this.formatter = formatter;
        }

        public string Name
        {
            get { return name; }
        }

        public LogLevel MinLevel
        {
            get { return minLevel; }
            set
            {
                if (value != minLevel)
                {
                    minLevel = value;
                    if (LogLevelChanged != null)
                        LogLevelChanged(this, new EventArgs());
                }
            }
        }

        public LogLevel MaxLevel
        {
            get { return maxLevel; }
            set
            {
                if (value != maxLevel)
                {
                    maxLevel = value;
                    if (LogLevelChanged != null)
                        LogLevelChanged(this, new EventArgs());
                }
            }
        }

        public bool FailOnError
        {
            get { return failOnError; }
            set { failOnError = value; }
        }

        public ILogFormatter Formatter
        {
            get { return formatter; }
            set
            {
                // Rejecting null lets callers use Formatter.Format without a null check.
                if (value == null)
                    throw new ArgumentNullException();
                formatter = value;
            }
        }

        /// <summary>
        /// Forwards each entry to the single-entry Append, so a subclass only has to implement that
        /// one.
        /// </summary>
        public virtual void Append(LogEntryList entries)
        {
            foreach (LogEntry entry in entries)
                Append(entry);
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// Appends formatted log entries to a file, retrying when the file is busy.
    /// </summary>
    public class LogFileAppender : LogAppenderBase
    {
        /// <summary>
        /// A relative name resolves against the process's current directory, and the file is opened
        /// anew for every write.
        /// </summary>
        private string filename;
        /// <summary>
        /// Extra attempts after the first failed write: 5 means up to six tries, about half a
        /// second of sleeping in all.
        /// </summary>
        private int maxRetries = 5;

        public LogFileAppender(string name) : base(name)
        {
            filename = "default.log";
        }

        public LogFileAppender(string name, string filename) : base(name)
        {
            this.filename = filename;
        }

        public LogFileAppender(string name, ILogFormatter formatter, string filename) : base(name, formatter)
        {
            this.filename = filename;
        }

        public string Filename
        {
            get { return filename; }
            set { filename = value; }
        }

        public int MaxRetries
        {
            get { return maxRetries; }
            set { maxRetries = value; }
        }

        /// <summary>
        /// Drops entries below MinLevel, then writes, retrying after 100 ms on an IOException such
        /// as another writer holding the file. Example: with MaxRetries 5 and a file that stays
        /// locked, Write runs six times. The last IOException is then rethrown only when
        /// FailOnError is set; otherwise the entry is lost without notice.
        /// </summary>
        public override void Append(LogEntry entry)
        {
            if (entry.Level < MinLevel)
                return;

            // The counter is local, so each call starts with the full number of retries.
            int retries = maxRetries;
            while (true)
            {
                try
                {
                    Write(entry);
                }
                catch (IOException)
                {
                    if (retries > 0)
                    {
                        retries--;
                        Thread.Sleep(100);
                        continue;
                    }
                    if (FailOnError)
                        throw;
                }
                break;
            }
        }

        /// <summary>
        /// Retries the whole batch on IOException; filtering by MinLevel happens per entry inside
        /// Write.
        /// </summary>
        public override void Append(LogEntryList entries)
        {
            int retries = maxRetries;
            while (true)
            {
                try
                {
                    Write(entries);
                }
                catch (IOException)
                {
                    if (retries > 0)
                    {
                        retries--;
                        Thread.Sleep(100);
                        continue;
                    }
                    if (FailOnError)
                        throw;
                }
                break;
            }
        }

        /// <summary>
        /// Opens in append mode and creates the file if it is missing; FileShare.Read lets others
        /// read the file, but not write it, while it is open. IOException is rethrown so the retry
        /// loop in Append sees it. Any other exception, such as a formatter error or denied access,
        /// is swallowed unless FailOnError is set.
        /// </summary>
        private void Write(LogEntry entry)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    using (StreamWriter writer = new StreamWriter(fs))
                    {
                        writer.WriteLine(Formatter.Format(entry));
                    }
                }
            }
            catch (IOException)
            {
                throw;
            }
            catch (Exception)
            {
                if (FailOnError)
                    throw;
            }
        }

        /// <summary>
        /// Same error handling as the single-entry Write, but opens the file once for the batch and
        /// writes one line per entry at or above MinLevel.
        /// </summary>
        private void Write(LogEntryList entries)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.Read)))
                {
                    int count = entries.Count;
                    for (int i = 0; i < count; i++)
                    {
                        LogEntry entry = entries[i];
                        if (entry.Level >= MinLevel)
                            writer.WriteLine(Formatter.Format(entry));
                    }
                }
            }
            catch (IOException)
            {
                throw;
            }
            catch (Exception)
            {
                if (FailOnError)
                    throw;
            }
        }
    }
}
