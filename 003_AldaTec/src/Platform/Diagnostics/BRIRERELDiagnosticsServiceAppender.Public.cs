/*
 * Forwards each log entry to the local SharePoint diagnostics service, both as a trace and as an
 * event log entry. Append picks a category from the entry's name prefix and maps the log level to
 * a separate trace severity and event severity. Each write is then filtered against the category's
 * own threshold. Failures never reach the caller: a failed event write is reported as a High
 * trace, and a failed trace is dropped.
 */
using Microsoft.SharePoint.Administration;
using AldaTec.Diagnostics;

namespace AldaTec.Platform.Diagnostics
{
    public class BRIRERELDiagnosticsServiceAppender : LogAppenderBase
    {
        public BRIRERELDiagnosticsServiceAppender() : base("BRIRERELDiagnosticsServiceAppender") { }

        /// <summary>
        /// Both writes are tried for every entry, and each is filtered on its own, so an entry can
        /// appear in the trace log and not in the event log.
        /// </summary>
        public override void Append(LogEntry entry)
        {
            var service = BRIRERELDiagnosticsService.Local;
            var category = GetCategory(service, entry.Category);
            var traceSeverity = GetTraceSeverity(entry.Level);
            WriteTrace(service, category, traceSeverity, entry.Message);
            var eventSeverity = GetEventSeverity(entry.Level);
            WriteLogMessage(service, category, eventSeverity, entry.Message);
        }

        private bool WriteLogMessage(BRIRERELDiagnosticsService service, SPDiagnosticsCategory category, EventSeverity eventSeverity, string message)
        {
            try
            {
                // In SharePoint's enum, lower values are more severe, so an entry passes when it
                // is at least as severe as the category's level. For example, with a category set
                // to Warning, Warn (Warning) passes and Info (Information) is skipped.
                if (eventSeverity >= EventSeverity.None && eventSeverity <= category.EventSeverity)
                {
                    service.WriteEvent((ushort)1, category, eventSeverity, message, new object[0]);
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                // The exception is logged as a trace because the event log is the channel that
                // just failed.
                string logError = string.Format("Error logging to the Windows Event Log. {0}", ex);
                WriteTrace(service, category, TraceSeverity.High, logError);
            }

            return false;
        }

        private void WriteTrace(BRIRERELDiagnosticsService service, SPDiagnosticsCategory category, TraceSeverity traceSeverity, string message)
        {
            try
            {
                // Works like the event filter: with a category set to Medium, Info maps to Medium
                // and passes, while Debug maps to Verbose and is skipped.
                if (traceSeverity >= TraceSeverity.None && traceSeverity <= category.TraceSeverity)
                {
                    service.WriteTrace((uint)1, category, traceSeverity, message, new object[0]);
                }
            }
            catch (System.Exception) { }
        }

        private SPDiagnosticsCategory GetCategory(BRIRERELDiagnosticsService service, string categoryName)
        {
            // Other is the fallback for any name outside the two prefixes. The trailing dot
            // matters: "AldaTec.CopyMove.Jobs" maps to CopyMove, while "AldaTec.Platformer" maps
            // to Other.
            var category = service[BRIRERELDiagnosticsCategory.Other];

            if (categoryName.StartsWith("AldaTec.Platform."))
            {
                category = service[BRIRERELDiagnosticsCategory.Platform];
            }
            else if (categoryName.StartsWith("AldaTec.CopyMove."))
            {
                category = service[BRIRERELDiagnosticsCategory.CopyMove];
            }

            return category;
        }

        private static EventSeverity GetEventSeverity(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug:
                    return EventSeverity.Verbose;
                case LogLevel.Info:
                    return EventSeverity.Information;
                case LogLevel.Warn:
                    return EventSeverity.Warning;
                case LogLevel.Error:
                    return EventSeverity.Error;
                case LogLevel.Fatal:
                    return EventSeverity.ErrorCritical;
                default:
                    return EventSeverity.None;
            }
        }

        private static TraceSeverity GetTraceSeverity(LogLevel level)
        {
            switch (level)
            {
                case LogLevel.Debug:
                    return TraceSeverity.Verbose;
                case LogLevel.Info:
                    return TraceSeverity.Medium;
                case LogLevel.Warn:
                    return TraceSeverity.Monitorable;
                case LogLevel.Error:
                    // Error and Fatal share Unexpected in the trace log, though the event log
                    // keeps them apart as Error and ErrorCritical.
                    return TraceSeverity.Unexpected;
                case LogLevel.Fatal:
                    return TraceSeverity.Unexpected;
                default:
                    return TraceSeverity.None;
            }
        }
    }
}
