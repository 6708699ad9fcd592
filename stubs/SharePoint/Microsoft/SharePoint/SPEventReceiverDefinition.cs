// Stand-in for SharePoint Server 2013: an event receiver registered on a list.
using System;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public sealed class SPEventReceiverDefinition
    {
        private readonly SPList list;
        private readonly EventReceiverData data;
        private readonly bool stored;

        internal SPEventReceiverDefinition(SPList list, EventReceiverData data)
        {
            this.list = list;
            this.stored = data != null;
            this.data = data ?? new EventReceiverData { SequenceNumber = 10000 };
        }

        public Guid Id { get { return this.data.Id; } }

        public string Name { get { return this.data.Name; } set { this.data.Name = value; } }

        public SPEventReceiverType Type { get { return (SPEventReceiverType)this.data.Type; } set { this.data.Type = (int)value; } }

        public string Assembly { get { return this.data.Assembly; } set { this.data.Assembly = value; } }

        public string Class { get { return this.data.Class; } set { this.data.Class = value; } }

        public int SequenceNumber { get { return this.data.SequenceNumber; } set { this.data.SequenceNumber = value; } }

        public string Data { get { return this.data.Data; } set { this.data.Data = value; } }

        public void Update()
        {
            FarmStore.Write(f =>
            {
                var receivers = this.list.Data.EventReceivers;
                receivers.RemoveAll(r => r.Id == this.data.Id);
                receivers.Add(this.data);
            });
        }

        public void Delete()
        {
            FarmStore.Write(f => this.list.Data.EventReceivers.RemoveAll(r => r.Id == this.data.Id));
        }
    }
}
