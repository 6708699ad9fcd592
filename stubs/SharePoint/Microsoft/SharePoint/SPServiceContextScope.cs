// Stand-in for SharePoint Server 2013: makes a service context the ambient one until disposed.
using System;

namespace Microsoft.SharePoint
{
    public sealed class SPServiceContextScope : IDisposable
    {
        private readonly SPServiceContext previous;

        public SPServiceContextScope(SPServiceContext serviceContext)
        {
            this.previous = SPServiceContext.Current;
            SPServiceContext.Current = serviceContext;
        }

        public void Dispose()
        {
            SPServiceContext.Current = this.previous;
        }
    }
}
