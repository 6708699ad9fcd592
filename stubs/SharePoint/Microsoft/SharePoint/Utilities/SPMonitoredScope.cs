// Stand-in for SharePoint Server 2013: a timed scope of the developer dashboard (SPMonitoredScope).
using System;
using System.Diagnostics;

namespace Microsoft.SharePoint.Utilities
{
    /// <summary>Measures the time of the code it wraps and writes it to the trace when it ends.</summary>
    public sealed class SPMonitoredScope : IDisposable
    {
        private readonly string name;
        private readonly Stopwatch stopwatch = Stopwatch.StartNew();

        public SPMonitoredScope(string name)
        {
            this.name = name;
        }

        public void Dispose()
        {
            if (this.stopwatch.IsRunning)
            {
                this.stopwatch.Stop();
                Trace.WriteLine(string.Format("SPMonitoredScope {0}: {1} ms", this.name, this.stopwatch.ElapsedMilliseconds));
            }
        }
    }
}
