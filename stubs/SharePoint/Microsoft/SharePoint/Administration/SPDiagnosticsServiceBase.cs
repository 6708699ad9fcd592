// Stand-in for SharePoint Server 2013: a diagnostics logging service (areas and categories); traces and events go to the farm's log file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// Writes traces and events as lines to the log file of the stand-in's "ULS": LOGS/&lt;machine&gt;-&lt;yyyyMMdd&gt;.log
    /// in the log location (the folder "LOGS" beside the farm file).
    /// </summary>
    public abstract class SPDiagnosticsServiceBase : SPService
    {
        private static readonly object Sync = new object();
        private SPDiagnosticsAreaCollection areas;

        protected SPDiagnosticsServiceBase()
        {
        }

        protected SPDiagnosticsServiceBase(string name, SPFarm farm)
            : base(name, farm)
        {
        }

        /// <summary>The service of the type registered in the farm, or an unregistered instance when there is none.</summary>
        public static T GetLocal<T>() where T : SPDiagnosticsServiceBase, new()
        {
            SPFarm farm = SPFarm.Local;
            T service = farm == null ? null : farm.Services.GetValue<T>();
            return service ?? new T();
        }

        public SPDiagnosticsAreaCollection Areas
        {
            get { return this.areas ?? (this.areas = new SPDiagnosticsAreaCollection(this.ProvideAreas() ?? Enumerable.Empty<SPDiagnosticsArea>())); }
        }

        /// <summary>The folder of the trace log files.</summary>
        public string LogLocation
        {
            get
            {
                string farmFile = FarmStore.FilePath;
                return Path.Combine(farmFile == null ? AppDomain.CurrentDomain.BaseDirectory : Path.GetDirectoryName(farmFile), "LOGS");
            }
        }

        protected virtual IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            return Enumerable.Empty<SPDiagnosticsArea>();
        }

        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
        {
            Write(this.LogLocation, category, severity.ToString(), id, data == null || data.Length == 0 ? output : string.Format(CultureInfo.InvariantCulture, output, data));
        }

        public void WriteEvent(ushort id, SPDiagnosticsCategory category, EventSeverity severity, string output, params object[] data)
        {
            Write(this.LogLocation, category, "Event " + severity, id, data == null || data.Length == 0 ? output : string.Format(CultureInfo.InvariantCulture, output, data));
        }

        internal static void WriteToLog(string category, string message)
        {
            string farmFile = FarmStore.FilePath;
            Write(Path.Combine(farmFile == null ? AppDomain.CurrentDomain.BaseDirectory : Path.GetDirectoryName(farmFile), "LOGS"), new SPDiagnosticsCategory(category, TraceSeverity.Verbose, EventSeverity.None), TraceSeverity.Verbose.ToString(), 0, message);
        }

        private static void Write(string folder, SPDiagnosticsCategory category, string level, uint id, string message)
        {
            string line = string.Join("\t", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ff", CultureInfo.InvariantCulture), System.Diagnostics.Process.GetCurrentProcess().ProcessName, category.Area == null ? string.Empty : category.Area.Name, category.Name, id.ToString(CultureInfo.InvariantCulture), level, (message ?? string.Empty).Replace(Environment.NewLine, " "));
            lock (Sync)
            {
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, Environment.MachineName + "-" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log"), line + Environment.NewLine);
            }
        }
    }
}
