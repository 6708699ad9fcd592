/*
 * Runs the copy and move actions inside a real workflow runtime against a test farm, and checks
 * that both end at the licence check without touching the document. Each wrapper workflow holds
 * one action and passes the runtime's creation parameters on to it. RunOnDocument starts the
 * runtime, creates the workflow with those parameters and waits for it to complete or terminate.
 * The theory then inspects the termination exception and the library's contents.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Workflow.Activities;
using System.Workflow.Runtime;
using AldaTec.CopyMove.Workflow;
using AldaTec.Licensing;
using AldaTec.Tests.Platform;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowActions;
using Xunit;

namespace AldaTec.Tests.Workflow
{
    /// <summary>
    /// The workflow actions run as SharePoint's workflow host runs them: a workflow holding the
    /// action, started in a workflow runtime that has SharePoint's service. The action finds its
    /// item and target and loads the site's settings; the copy or move itself begins behind the
    /// licence check, which no licence passes here.
    /// </summary>
    [Collection("SharePoint farm")]
    public class ItemActivityTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each theory row, so each row gets its own farm, released
        /// in Dispose.
        /// </summary>
        private readonly PlatformFarm farm = new PlatformFarm();

        public void Dispose()
        {
            this.farm.Dispose();
        }

        /// <summary>
        /// CreateWorkflow assigns its parameter dictionary to public properties of the same name,
        /// so these setter-only properties must match the keys in RunOnDocument for the values to
        /// reach the inner action.
        /// </summary>
        public class CopyItemWorkflow : SequentialWorkflowActivity
        {
            private readonly CopyItemActivity action = new CopyItemActivity();

            public CopyItemWorkflow() { this.Activities.Add(this.action); }

            public WorkflowContext __Context { set { this.action.__Context = value; } }

            public string ListId { set { this.action.ListId = value; } }

            public SPItemKey ListItem { set { this.action.ListItem = value; } }

            public string TargetFolderUrl { set { this.action.TargetFolderUrl = value; } }
        }

        public class MoveItemWorkflow : SequentialWorkflowActivity
        {
            private readonly MoveItemActivity action = new MoveItemActivity();

            public MoveItemWorkflow() { this.Activities.Add(this.action); }

            public WorkflowContext __Context { set { this.action.__Context = value; } }

            public string ListId { set { this.action.ListId = value; } }

            public SPItemKey ListItem { set { this.action.ListItem = value; } }

            public string TargetFolderUrl { set { this.action.TargetFolderUrl = value; } }
        }

        /// <summary>Runs the workflow on the document "a.txt" of the team site's library; gives what ended it.</summary>
        private static Exception RunOnDocument(Type workflowType, SPWeb web, SPList library, SPListItem item)
        {
            // Stays null when the workflow completes, so a null return means it ended normally.
            Exception ended = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            using (WorkflowRuntime runtime = new WorkflowRuntime())
            {
                // Registered before StartRuntime, because the runtime refuses new services once it
                // has started.
                runtime.AddService(new SPWinOESharePointService(web));
                runtime.WorkflowCompleted += (sender, e) => done.Set();
                // The exception is stored before the event is set, so the waiting thread reads it
                // after WaitOne returns. Both handlers release the same event, so either ending
                // stops the wait.
                runtime.WorkflowTerminated += (sender, e) => { ended = e.Exception; done.Set(); };
                runtime.StartRuntime();

                WorkflowInstance instance = runtime.CreateWorkflow(workflowType, new Dictionary<string, object>
                {
                    { "__Context", new WorkflowContext(web, web.SiteUsers["SHAREPOINT\\system"]) },
                    { "ListId", library.ID.ToString() },
                    { "ListItem", new SPItemKey(item.ID) },
                    { "TargetFolderUrl", "/Shared Documents/Target" },
                });
                instance.Start();
                // Bounds the wait to one minute, so a workflow that never ends fails the test
                // instead of hanging it.
                Assert.True(done.WaitOne(TimeSpan.FromMinutes(1)), "the workflow did not end");
            }
            return ended;
        }

        [Theory]
        [InlineData(typeof(CopyItemWorkflow))]
        [InlineData(typeof(MoveItemWorkflow))]
        public void CopyAndMoveItemStopAtTheLicenceCheckAndLeaveTheItem(Type workflowType)
        {
            using (SPSite site = new SPSite(this.farm.Url))
            {
                SPWeb web = site.RootWeb;
                SPList library = web.Lists["Documents"];
                // Creates the folder that TargetFolderUrl names, so a.txt missing from it later
                // shows that nothing was copied.
                library.RootFolder.SubFolders.Add("Target");
                SPListItem item = library.RootFolder.Files.Add("a.txt", new byte[] { 1, 2, 3 }).Item;

                Exception ended = RunOnDocument(workflowType, web, library, item);

                Assert.IsAssignableFrom<LicenseException>(ended);
                // Ties the exception to the method that raised it, not to any LicenseException
                // thrown elsewhere.
                Assert.Equal("EnsureLicensed", ended.TargetSite.Name);
                Assert.True(web.GetFile("/Shared Documents/a.txt").Exists);
                Assert.False(web.GetFile("/Shared Documents/Target/a.txt").Exists);
                // Checks that the run left no history list behind.
                Assert.Null(web.Lists.TryGetList("Workflow History"));
            }
        }
    }
}
