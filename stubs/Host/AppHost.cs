// Stand-in for SharePoint Server 2013: the ASP.NET application of one web application (its IIS site), hosted in process.
namespace AldaTec.Host
{
    using System;
    using System.Web.Hosting;

    /// <summary>
    /// Lives in the web application's AppDomain that <see cref="ApplicationHost.CreateApplicationHost"/>
    /// creates, and runs each request there.
    /// </summary>
    public class AppHost : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public ResponseData Process(RequestData request)
        {
            return new WorkerRequest(request, HostingEnvironment.ApplicationPhysicalPath).Run();
        }
    }
}
