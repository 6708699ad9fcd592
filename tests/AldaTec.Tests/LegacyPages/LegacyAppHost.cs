using System;
using System.Globalization;
using System.IO;
using System.Web;
using AldaTec.CopyMove;
using AldaTec.CopyMove.WebPages;
using AldaTec.Host;
using AldaTec.Platform;
using Microsoft.SharePoint;

namespace AldaTec.Tests.LegacyPages
{
    /// <summary>
    /// The host's ASP.NET application with a door for the tests into its AppDomain: there it runs a
    /// legacy job as the Run page does (its log kept in the application cache under its id), so
    /// that the pages which follow a job find it.
    /// </summary>
    public class LegacyAppHost : AppHost
    {
        /// <summary>
        /// Runs a copy of the items under the source folder to the target folder, as the Run page's
        /// thread does (or behind the licence check), and keeps it under a new job id; the job's
        /// warnings are added to its log.
        /// </summary>
        public string RunJob(string sourceUrl, string targetUrl, string[] warnings, bool behindTheLicenceCheck)
        {
            string page = new Uri(new Uri(sourceUrl), "/_layouts/brirerel/CopyMove/Run.aspx").ToString();
            HttpContext.Current = new HttpContext(new HttpRequest("Run.aspx", page, "Operation=Copy"), new HttpResponse(TextWriter.Null));
            try
            {
                if (!CopyMoveApplication.IsInitialized)
                {
                    CopyMoveApplication.Initialize();
                }

                string id = Guid.NewGuid().ToString("D");
                OperationInfo operationInfo = new OperationInfo();
                operationInfo.Operation = CopyMoveOperation.Copy;
                operationInfo.SelectedItems = new[] { "*" };
                operationInfo.SourceUrl = sourceUrl;
                operationInfo.TargetUrl = targetUrl;
                operationInfo.ReturnSourceUrl = sourceUrl;
                operationInfo.ReturnTargetUrl = targetUrl;
                LogFile log = new LogFile(id, SPContext.Current, SPContext.Current.Web.CurrentUser.LoginName, CultureInfo.InvariantCulture, operationInfo);
                BRIRERELApplication.Cache.Put(id, new ExecutionContext(new UserInput(HttpContext.Current.Request), log), TimeSpan.FromMinutes(60));

                if (behindTheLicenceCheck)
                {
                    log.Run((processor, transaction) => processor.TransactLicensed(CopyMoveOperation.Copy, transaction));
                }
                else
                {
                    log.AcceptResponsability();
                }
                foreach (string warning in warnings)
                {
                    log.Warnings.Add(warning);
                }
                return id;
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        /// <summary>
        /// Whether the job still stops at warnings; null when no job has the id.
        /// </summary>
        public bool? RunsDetailed(string id)
        {
            ExecutionContext context = BRIRERELApplication.Cache[id] as ExecutionContext;
            return context == null ? (bool?)null : context.LogFile.RunDetailed;
        }
    }
}
