// Stand-in for SharePoint Server 2013: a named, timed scope of code (written to the trace log when it ends).
using System;
using System.Diagnostics;

namespace Microsoft.SharePoint.Utilities
{
    public sealed class SPMonitoredScope : IDisposable
    {
        private readonly string name;
        private readonly Stopwatch watch = Stopwatch.StartNew();
        private bool disposed;

        public SPMonitoredScope(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The time limit is ignored here, whereas SharePoint also reports a scope that runs longer
        /// than it.
        /// </summary>
        public SPMonitoredScope(string name, uint maximumExecutionTime)
            : this(name)
        {
        }

        public void Dispose()
        {
            if (!this.disposed)
            {
                this.disposed = true;
                this.watch.Stop();
                Administration.SPDiagnosticsServiceBase.WriteToLog("Monitored scope", "Leaving monitored scope (" + this.name + "). Execution time=" + this.watch.Elapsed.TotalMilliseconds.ToString("0.####", System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }
}
