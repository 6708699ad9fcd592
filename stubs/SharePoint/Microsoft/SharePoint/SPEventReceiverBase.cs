// Stand-in for SharePoint Server 2013: the base of event receivers.
using System;

namespace Microsoft.SharePoint
{
    public class SPEventReceiverBase
    {
        [ThreadStatic]
        private static bool eventFiringDisabled;

        /// <summary>Whether SharePoint raises events for changes made on this thread.</summary>
        protected bool EventFiringEnabled
        {
            get { return !eventFiringDisabled; }
            set { eventFiringDisabled = !value; }
        }
    }
}
