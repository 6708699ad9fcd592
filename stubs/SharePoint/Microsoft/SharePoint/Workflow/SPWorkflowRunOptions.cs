// Stand-in for SharePoint Server 2013: how a workflow is started.
using System;

namespace Microsoft.SharePoint.Workflow
{
    [Flags]
    public enum SPWorkflowRunOptions
    {
        Synchronous = 0,
        Asynchronous = 1,
        SynchronousAllowPostpone = 2,
        AsynchronousAllowPostpone = 3,
        SkipEventRaising = 4
    }
}
