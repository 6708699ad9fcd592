// Stand-in for SharePoint Server 2013: whether this process can serve ASP.NET requests at all.
using System;

namespace Microsoft.SharePoint.StandIn
{
    internal static class Requests
    {
        /// <summary>
        /// False where the runtime has no System.Web (PowerShell 7 runs on .NET): no request is
        /// ever current there, as in the SharePoint Management Shell. Code that reads
        /// HttpContext sits in methods of its own, called only when this is true.
        /// </summary>
        public static readonly bool SystemWebAvailable =
            Type.GetType("System.Web.HttpContext, System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", false) != null;
    }
}
