// Stand-in for SharePoint Server 2013: the scope in which a service context is the current one.
namespace Microsoft.SharePoint
{
    using System;

    public sealed class SPServiceContextScope : IDisposable
    {
        private readonly SPServiceContext previous;

        public SPServiceContextScope(SPServiceContext context)
        {
            this.previous = SPServiceContext.Current;
            SPServiceContext.Current = context;
        }

        public void Dispose()
        {
            SPServiceContext.Current = this.previous;
        }
    }
}
