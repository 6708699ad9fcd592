// Stand-in for SharePoint Server 2013: how a started workflow runs.
using System;

namespace Microsoft.SharePoint.Workflow
{
    [Flags]
    public enum SPWorkflowRunOptions
    {
        Synchronous = 0,
        Asynchronous = 1,
        SynchronousAllowPostpone = 2
    }
}
