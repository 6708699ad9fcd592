/*
 * Turns a pattern string into an ordered array of parts once, in the constructor, and then renders
 * each LogEntry by joining those parts. ParsePattern splits the pattern into literal text and '%'
 * tokens, CreateDynamicPart maps each token to a part class that reads one entry field, and
 * PatternPart.RenderPadded applies the optional width. Pattern syntax errors surface as
 * LogException from the constructor, not from Format.
 */
using System;
using AldaTec.Collections;
using AldaTec.Text;

namespace AldaTec.Diagnostics
{
    ///<summary>
    /// Formats LogEntry instances using configurable patterns:
    /// %time(fmt) - DateTime.ToString(fmt) of entry time
    /// %process - entry.Process
    /// %thread - entry.Thread
    /// %user - entry.User
    /// %source - entry.Category
    /// %level - LogLevel enum as string
    /// %message - message
    /// Parameters can be prepended with num: or -num: to format the output xxx characters in width.
    ///</summary>
    public class PatternFormatter : ILogFormatter
    {
        /// <summary>
        /// Every width here is positive, so these fields are left-aligned and padded on the right;
        /// the message comes last without a width, so it is never padded.
        /// </summary>
        private const string DefaultPattern = "%time(s),%time(fff)  %15:process %25:thread %12:user %80:source %10:level %message";

        /// <summary>
        /// Built by the constructor and only read afterwards; Format walks it in pattern order.
        /// </summary>
        private readonly PatternPart[] parts;

        ///<summary>
        /// Creates a new PatternFormatter with a default pattern that is left-aligned and should look ok in the logs.
        ///</summary>
        public PatternFormatter()
        {
            parts = ParsePattern(DefaultPattern);
        }

        ///<summary>
        /// Creates a new PatternFormatter with a supplied pattern.
        ///</summary>
        public PatternFormatter(string pattern)
        {
            parts = ParsePattern(pattern);
        }

        ///<summary>
        /// Formats a LogEntry into a log entry string.
        ///</summary>
        public string Format(LogEntry entry)
        {
            StringBuffer bfr = new StringBuffer(250);
            for (int i = 0; i < parts.Length; i++)
            {
                // Parts that render to null or empty text add nothing to the output.
                string part = parts[i].RenderPadded(entry);
                if (!string.IsNullOrEmpty(part))
                    bfr.Append(part);
            }
            return bfr.ToString();
        }

        /// <summary>
        /// Private shorthand for a list of parts, used only while parsing.
        /// </summary>
        private class PatternList : System.Collections.Generic.List<PatternPart>{}

        /// <summary>
        /// Scans the pattern once. curPart is null while reading literal text and holds the token
        /// text after a '%'. Example: "%level - %message" yields LevelPart, LiteralPart(" - ") and
        /// MessagePart; "%level: x" fails, because the ':' is absorbed into the token.
        /// </summary>
        private PatternPart[] ParsePattern(string pattern)
        {
            PatternList result = new PatternList();
            string curPart = null;

            string constPart = "";
            int p = 0;
            while (p < pattern.Length)
            { 
                char c = pattern[p++];

                if (curPart != null)
                {
                    if (IsTokenEnd(c))
                    {
                        result.Add(CreateDynamicPart(curPart));
                        curPart = null;
                        // The terminating character is not consumed. Stepping p back lets the next
                        // pass treat it as literal text or as the '%' of a following token.
                        p--;
                    }
                    else
                    {
                        // Letters, digits, brackets, '-' and ':' all stay in the token. A time
                        // format inside brackets can therefore use only those characters; a space
                        // or '.' ends the token early, and the missing ')' then throws.
                        curPart += c;
                    }
                    // A token that runs to the end of the pattern has no terminator, so it is
                    // flushed here. A token ended by the last character was already stepped back,
                    // so p is not at the end and the token is not added twice.
                    if (p == pattern.Length)
                        result.Add(CreateDynamicPart(curPart));
                }
                else
                {
                    if (c == '%')
                    {
                        if (constPart != "")
                        {
                            result.Add(new LiteralPart(constPart));
                            constPart = "";
                        }
                        // An empty curPart marks an open token. A '%' followed directly by a
                        // terminator produces an empty token, which CreateDynamicPart rejects as
                        // unrecognized.
                        curPart = "";
                        continue;
                    }
                    constPart += c;
                }
            }
            // Flushes literal text that follows the last token.
            if (constPart != "")
                result.Add(new LiteralPart(constPart));
            return result.ToArray();
        }

        /// <summary>
        /// Splits a token into an optional width prefix, a name and an optional bracketed
        /// parameter. Example: "-12:time(HH:mm)" first gives name "-12:time" and param "HH:mm",
        /// then width -12 and name "time".
        /// </summary>
        private PatternPart CreateDynamicPart(string arg)
        {
            string name = arg;
            string param = null;

            int pi = arg.IndexOf('(');
            int pic;
            string strLen;
            int p;
            if (pi > 0)
            { 
                name = arg.Substring(0, pi);
                pic = arg.IndexOf(')');
                // The first ')' must be the last character, so nothing may follow the parameter
                // and the parameter cannot contain ')'.
                if (pic == -1 || pic < arg.Length - 1)
                    throw new LogException("Syntax error in log pattern, expected a closing bracket ')'.");
                param = arg.Substring(pi + 1, pic - pi - 1);
            }

            int padLeft = 0;
            strLen = "";
            p = 0;
            char c = '\0';
            bool exhausted = true;
            // Collects the leading run of '-' and digits. exhausted stays true only when the whole
            // token is such a run, and that token then fails as an unrecognized name.
            while (p < arg.Length)
            {
                c = arg[p++];
                if (c != '-' && (c < '0' || c > '9'))
                {
                    exhausted = false;
                    break;
                }
                strLen += c;
            }
            if (!exhausted && strLen != "")
            {
                // number defined
                if (c != ':')
                    throw new LogException("Syntax error in log pattern, expected ':'.");
                // A run that is not a valid integer, such as "1-2", leaves padLeft at 0, because
                // TryParse yields 0 on failure.
                int.TryParse(strLen, out padLeft);
                name = name.Substring(strLen.Length + 1);
            }
            // Names are compared in lower case, so "%Level" and "%level" are equivalent.
            switch (name.ToLower())
            { 
                case "time":
                    return new TimestampPart(padLeft, param);

                case "process":
                    return new ProcessPart(padLeft);

                case "thread":
                    return new ThreadPart(padLeft);

                case "user":
                    return new UserPart(padLeft);

                case "source":
                    return new CategoryPart(padLeft);

                case "level":
                    return new LevelPart(padLeft);

                case "message":
                    return new MessagePart(padLeft);

                default:
                    throw new LogException("Unrecognized log pattern parameter '"+arg+"'");
            }
        }

        /// <summary>
        /// Lists the characters that may appear inside a token; any other character ends it.
        /// </summary>
        private bool IsTokenEnd(char c)
        {
            if (c >= 'a' && c <= 'z') return false;
            if (c >= 'A' && c <= 'Z') return false;
            if (c >= '0' && c <= '9') return false;
            if (c == '(' || c == ')') return false;
            if (c == '-' || c == ':') return false;
            return true;
        }

        private abstract class PatternPart
        {
            private readonly int padLeft;
            protected abstract string Render(LogEntry entry);
            protected PatternPart(int padLeft)
            {
                this.padLeft = padLeft;
            }
            /// <summary>
            /// A negative width right-aligns by adding spaces on the left, a positive width
            /// left-aligns by adding them on the right, and zero leaves the text as is. Example:
            /// width -5 turns "abc" into "  abc", and width 5 turns it into "abc  ". Text already
            /// at or over the width is returned unchanged, never truncated.
            /// </summary>
            internal string RenderPadded(LogEntry entry)
            {
                string res = Render(entry);
                if (this.padLeft < 0 && res.Length < -padLeft)
                {
                    StringBuffer bfr = new StringBuffer(-padLeft);
                    for (int i = -padLeft - res.Length, p = 0; p < i; p++)
                        bfr.Append(' ');
                    bfr.Append(res);
                    res = bfr.ToString();
                }
                else if (this.padLeft > 0 && res.Length < padLeft)
                {
                    StringBuffer bfr = new StringBuffer(padLeft);
                    bfr.Append(res);
                    for (int i = padLeft - res.Length, p = 0; p < i; p++)
                        bfr.Append(' ');
                    res = bfr.ToString();
                }
                return res;
            }
        }

        private class LiteralPart : PatternPart
        {
            private readonly string content;
            /// <summary>
            /// Literal text is created with width 0, so it is never padded.
            /// </summary>
            internal LiteralPart(string fmt)
                : base(0)
            {
                content = fmt;
            }
            protected override string Render(LogEntry entry)
            {
                return content;
            }
        }
        private class TimestampPart : PatternPart
        {
            private readonly string timeFormat;
            internal TimestampPart(int padLeft, string fmt)
                : base(padLeft)
            {
                this.timeFormat = fmt;
            }
            protected override string Render(LogEntry entry)
            {
                // Without a bracketed format, the timestamp uses the standard "s" sortable format.
                if (!string.IsNullOrEmpty(this.timeFormat))
                    return entry.Timestamp.ToString(timeFormat);
                return entry.Timestamp.ToString("s");
            }
        }
        private class ProcessPart : PatternPart
        {
            internal ProcessPart(int padLeft)
                : base(padLeft)
            {
            }
            protected override string Render(LogEntry entry)
            {
                return entry.Process;
            }
        }
        private class ThreadPart : PatternPart
        {
            internal ThreadPart(int padLeft)
                : base(padLeft)
            {
            }
            protected override string Render(LogEntry entry)
            {
                return entry.Thread;
            }
        }
        private class UserPart : PatternPart
        {
            internal UserPart(int padLeft)
                : base(padLeft)
            {
            }
            protected override string Render(LogEntry entry)
            {
                return entry.User;
            }
        }
        private class CategoryPart : PatternPart
        {
            internal CategoryPart(int padLeft)
                : base(padLeft)
            {
            }
            protected override string Render(LogEntry entry)
            {
                return entry.Category;
            }
        }
        private class LevelPart : PatternPart
        {
            internal LevelPart(int padLeft)
                : base(padLeft)
            {
            }
            protected override string Render(LogEntry entry)
            {
                // Renders the enum member name.
                return entry.Level.ToString();
            }
        }
        private class MessagePart : PatternPart
        {
            internal MessagePart(int padLeft)
                : base(padLeft)
            {
            }
            protected override string Render(LogEntry entry)
            {
                return entry.Message;
            }
        }
    }
}
