namespace AldaTec.Platform.Diagnostics
{
    using System;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Represents an appender that logs events to the BRIRERELDiagnosticsService.
    /// </summary>
    /// <remarks>
    /// The BRIRERELDiagnosticsService appender sends events to the <see cref="BRIRERELDiagnosticsService"/> based logging mechansim.
    /// Defined levels will get routed to the appropriate location.
    /// Each category can be turned on/off in ULS logs using the Diagnostics
    /// logging configuration page in Central Administration.
    /// </remarks>
    internal class BRIRERELDiagnosticsServiceAppender : AldaTec.Diagnostics.LogAppenderBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BRIRERELDiagnosticsServiceAppender"/> class.
        /// </summary>
        internal BRIRERELDiagnosticsServiceAppender()
            : base("BRIRERELDiagnosticsServiceAppender")
        {
        }

        /// <summary>
        /// Appends the specified log entry.
        /// </summary>
        /// <param name="entry">The entry.</param>
        public override void Append(AldaTec.Diagnostics.LogEntry entry)
        {
            // Every entry is offered to both the trace log and the event log. Each write is
            // filtered separately by the category's configured severity.
            BRIRERELDiagnosticsService diag = BRIRERELDiagnosticsService.Local;
            SPDiagnosticsCategory category = this.GetSPDiagnosticsCategory(diag, entry.Category);

            TraceSeverity traceSeverity = GetTraceSeverity(entry.Level);
            this.WriteTrace(diag, category, traceSeverity, entry.Message);

            EventSeverity eventSeverity = GetEventSeverity(entry.Level);
            this.WriteEvent(diag, category, eventSeverity, entry.Message); 
        }

        /// <summary>
        /// Writes the event.
        /// </summary>
        /// <param name="diag">The diag.</param>
        /// <param name="category">The category.</param>
        /// <param name="severity">The severity.</param>
        /// <param name="message">The message.</param>
        private bool WriteEvent(BRIRERELDiagnosticsService diag, SPDiagnosticsCategory category, EventSeverity severity, string message)
        {
            try
            {
                // Lower enum values are more severe, so the <= test passes entries at or above the
                // configured level. None maps to 0 but also passes this test.
                if (severity >= 0 && severity <= category.EventSeverity)
                {
                    diag.WriteEvent(1, category, severity, message);

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Consume the exception and write a trace entry.
                message = string.Format("Error logging to the Windows Event Log. {0}", ex);
                // A failed event write falls back to a High trace entry, which is still subject to
                // the category's trace threshold.
                this.WriteTrace(diag, category, TraceSeverity.High, message);
            }

            return false;
        }

        /// <summary>
        /// Writes the trace.
        /// </summary>
        /// <param name="diag">The diag.</param>
        /// <param name="category">The category.</param>
        /// <param name="severity">The severity.</param>
        /// <param name="message">The message.</param>
        private void WriteTrace(BRIRERELDiagnosticsService diag, SPDiagnosticsCategory category, TraceSeverity severity, string message)
        {
            try
            {
                // Every trace failure is swallowed, so logging never throws to the caller.
                if (severity >= 0 && severity <= category.TraceSeverity)
                {
                    diag.WriteTrace(1, category, severity, message);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Gets the <see cref="SPDiagnosticsCategory"/> for the specified log event category.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="category">The category.</param>
        /// <returns>A <see cref="SPDiagnosticsCategory"/> if available; otherwise <see cref="BRIRERELDiagnosticsCategory.Other"/>.</returns>
        private SPDiagnosticsCategory GetSPDiagnosticsCategory(BRIRERELDiagnosticsService service, string category)
        {
            // Defaults to Other. The prefix tests are case-sensitive, and a null category throws
            // here before any fallback.
            SPDiagnosticsCategory c = service[AldaTec.Platform.Diagnostics.BRIRERELDiagnosticsCategory.Other];

            // Determine the SPDiagnostics category based on the log event category.
            if (category.StartsWith("AldaTec.Platform."))
            {
                c = service[AldaTec.Platform.Diagnostics.BRIRERELDiagnosticsCategory.Platform];
            }
            else if (category.StartsWith("AldaTec.CopyMove."))
            {
                c = service[AldaTec.Platform.Diagnostics.BRIRERELDiagnosticsCategory.CopyMove];
            }

            return c;
        }

        /// <summary>
        /// Gets the SPDiagnostic <see cref="EventSeverity"/> using the specified <see cref="AldaTec.Diagnostics.LogLevel"/>.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <returns>The corresponding <see cref="EventSeverity"/></returns>
        private static EventSeverity GetEventSeverity(AldaTec.Diagnostics.LogLevel level)
        {
            switch (level)
            {
                case AldaTec.Diagnostics.LogLevel.Debug:
                    return EventSeverity.Verbose;
                case AldaTec.Diagnostics.LogLevel.Info:
                    return EventSeverity.Information;
                case AldaTec.Diagnostics.LogLevel.Warn:
                    return EventSeverity.Warning;
                case AldaTec.Diagnostics.LogLevel.Error:
                    return EventSeverity.Error;
                case AldaTec.Diagnostics.LogLevel.Fatal:
                    // Any level not listed falls through to None.
                    return EventSeverity.ErrorCritical;
            }

            return EventSeverity.None;
        }

        /// <summary>
        /// Gets the SPDiagnostic <see cref="TraceSeverity"/> using the specified <see cref="AldaTec.Diagnostics.LogLevel"/>.
        /// </summary>
        /// <param name="level">The log level.</param>
        /// <returns>The corresponding <see cref="TraceSeverity"/></returns>
        private static TraceSeverity GetTraceSeverity(AldaTec.Diagnostics.LogLevel level)
        {
            switch (level)
            {
                case AldaTec.Diagnostics.LogLevel.Debug:
                    return TraceSeverity.Verbose;
                case AldaTec.Diagnostics.LogLevel.Info:
                    return TraceSeverity.Medium;
                case AldaTec.Diagnostics.LogLevel.Warn:
                    return TraceSeverity.Monitorable;
                case AldaTec.Diagnostics.LogLevel.Error:
                    // Error and Fatal share the same trace severity, so the trace log does not
                    // tell them apart.
                    return TraceSeverity.Unexpected;
                case AldaTec.Diagnostics.LogLevel.Fatal:
                    return TraceSeverity.Unexpected;
            }

            return TraceSeverity.None;
        }
    }
}
