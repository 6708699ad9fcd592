/*
 * Decorates another appender by stamping each log entry with the process name, the current
 * thread's name and the current user's name before passing it on. Levels and name are read from
 * and written to the wrapped appender. The process name is read once, when the wrapper is built.
 */
using System;
using System.Security.Principal;
using System.Threading;
using AldaTec.Diagnostics;

namespace Caching
{
    internal sealed class LogAppenderWrapper : ILogAppender
    {
        internal LogAppenderWrapper( ILogAppender wrappee )
        {
            this.wrappee = wrappee;
            this.process = System.Diagnostics.Process.GetCurrentProcess().ProcessName;
        }

        public AldaTec.Diagnostics.LogLevel MinLevel
        {
            get
            {
                return this.wrappee.MinLevel;
            }
            set
            {
                // Setting a level here changes the wrapped appender, which is how
                // LogConfiguration.SetLogLevel reaches a composite.
                this.wrappee.MinLevel = value;
            }
        }

        public AldaTec.Diagnostics.LogLevel MaxLevel
        {
            get
            {
                return this.wrappee.MaxLevel;
            }
            set
            {
                this.wrappee.MaxLevel = value;
            }
        }

        public string Name
        {
            get
            {
                return this.wrappee.Name;
            }
        }

        public void Append( AldaTec.Diagnostics.LogEntry entry )
        {
            entry.Process = this.process;
            entry.Thread = GetCurrentThreadName();
            entry.User = GetCurrentUserName();
            this.wrappee.Append( entry );
        }

        public void Append( AldaTec.Diagnostics.LogEntryList entries )
        {
            // The count is read once before the loop. Thread and user are looked up again for
            // every entry, though all of them run on the calling thread.
            for ( int i = entries.Count, index = 0; index < i; index++ )
            {
                entries[ index ].Process = this.process;
                entries[ index ].Thread = GetCurrentThreadName();
                entries[ index ].User = GetCurrentUserName();
            }
            this.wrappee.Append( entries );
        }

        private static string GetCurrentThreadName()
        {
            string name = Thread.CurrentThread.Name;
            if ( string.IsNullOrEmpty( name ) )
            {
                // An unnamed thread is identified by its hash code instead, so the name is never
                // null or empty.
                name = Thread.CurrentThread.GetHashCode().ToString();
            }
            return name;
        }

        private static string GetCurrentUserName()
        {
            string str = null;
            WindowsIdentity current = null;
            try
            {
                current = WindowsIdentity.GetCurrent();
            }
            catch ( PlatformNotSupportedException )
            {
                // No Windows account where .NET runs on another system (PowerShell 7 on Linux).
            }
            if ( current != null )
            {
                str = current.Name;
            }
            // An empty Windows name, or no name at all when GetCurrent threw or returned null,
            // falls back to the name of Thread.CurrentPrincipal's identity.
            if ( string.IsNullOrEmpty( str ) )
            {
                return Thread.CurrentPrincipal.Identity.Name;
            }
            return str;
        }

        private readonly ILogAppender wrappee;
        private readonly string process;
    }
}
