// Stand-in for SharePoint Server 2013: a category of diagnostics logging with its levels.
namespace Microsoft.SharePoint.Administration
{
    public class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, TraceSeverity traceSeverity, EventSeverity eventSeverity)
            : this(name, traceSeverity, eventSeverity, 0, 0)
        {
        }

        public SPDiagnosticsCategory(string name, TraceSeverity traceSeverity, EventSeverity eventSeverity, uint messageId, uint id)
        {
            this.Name = name;
            this.TraceSeverity = traceSeverity;
            this.EventSeverity = eventSeverity;
            this.MessageId = messageId;
            this.Id = id;
            this.DefaultTraceSeverity = traceSeverity;
            this.DefaultEventSeverity = eventSeverity;
        }

        public string Name { get; private set; }

        public uint Id { get; private set; }

        public uint MessageId { get; private set; }

        public TraceSeverity TraceSeverity { get; set; }

        public EventSeverity EventSeverity { get; set; }

        public TraceSeverity DefaultTraceSeverity { get; private set; }

        public EventSeverity DefaultEventSeverity { get; private set; }

        public SPDiagnosticsArea Area { get; internal set; }
    }
}
