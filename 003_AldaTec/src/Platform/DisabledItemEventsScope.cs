using System;
using Microsoft.SharePoint;

namespace AldaTec.Platform
{
    /// <summary>
    /// Disables the list item events of the current thread until disposed: changes made inside the
    /// scope fire no event receivers. The former state is restored on Dispose.
    /// </summary>
    public sealed class DisabledItemEventsScope : SPItemEventReceiver, IDisposable
    {
        private readonly bool _wasEnabled;

        public DisabledItemEventsScope()
        {
            _wasEnabled = EventFiringEnabled;
            EventFiringEnabled = false;
        }

        public void Dispose()
        {
            EventFiringEnabled = _wasEnabled;
        }
    }
}
