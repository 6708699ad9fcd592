// Stand-in for SharePoint Server 2013: the context a SharePoint Designer workflow hands its actions (__Context).
using System;

namespace Microsoft.SharePoint.WorkflowActions
{
    /// <summary>The site, web and initiator of the running workflow.</summary>
    public class WorkflowContext
    {
        /// <summary>The workflow host creates it for the web the workflow runs in and the user who started it (null when none).</summary>
        public WorkflowContext(SPWeb web, SPUser initiatorUser)
        {
            if (web == null) throw new ArgumentNullException("web");
            this.Web = web;
            this.InitiatorUser = initiatorUser;
        }

        public SPWeb Web { get; private set; }

        public SPSite Site
        {
            get { return this.Web.Site; }
        }

        public SPUser InitiatorUser { get; private set; }
    }
}
