// Stand-in for SharePoint Server 2013: the event receivers registered on a list.
using System;
using System.Collections;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint
{
    public class SPEventReceiverDefinitionCollection : IEnumerable
    {
        private readonly SPList list;

        internal SPEventReceiverDefinitionCollection(SPList list)
        {
            this.list = list;
        }

        public int Count
        {
            get { return this.list.Data.EventReceivers.Count; }
        }

        public SPEventReceiverDefinition this[int index]
        {
            get { return new SPEventReceiverDefinition(this.list, this.list.Data.EventReceivers[index]); }
        }

        public SPEventReceiverDefinition this[Guid id]
        {
            get { return new SPEventReceiverDefinition(this.list, this.list.Data.EventReceivers.First(r => r.Id == id)); }
        }

        /// <summary>A new registration; its Update stores it.</summary>
        public SPEventReceiverDefinition Add()
        {
            return new SPEventReceiverDefinition(this.list, null);
        }

        public void Add(SPEventReceiverType receiverType, string assembly, string className)
        {
            FarmStore.Write(f => this.list.Data.EventReceivers.Add(new EventReceiverData { Type = (int)receiverType, Assembly = assembly, Class = className, SequenceNumber = 10000 }));
        }

        public IEnumerator GetEnumerator()
        {
            return this.list.Data.EventReceivers.Select(r => new SPEventReceiverDefinition(this.list, r)).ToList().GetEnumerator();
        }
    }
}
