using System;
using System.Collections.Generic;
using AldaTec.CopyMove;
using AldaTec.CopyMove.ApplicationPages;
using AldaTec.Host;
using AldaTec.Tests.CopyMove;
using AldaTec.Tests.LegacyPages;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace AldaTec.Tests.CopyMoveUI
{
    /// <summary>
    /// The host's ASP.NET application whose transaction store hands each transaction to the
    /// processor behind its licence check, and tells what it holds.
    /// </summary>
    public class ResultAppHost : AppHost
    {
        public void StartBehindTheLicenceCheck()
        {
            CopyMoveOperationManager.StartBehindLicenceCheck = (processor, operation, transaction) => processor.TransactLicensed(operation, (CopyMoveItemTransaction)transaction);
        }

        /// <summary>
        /// Stores a copy that halts on warnings, as the services hand theirs on, and starts it through
        /// the store in a request of the site, as a dialog does.
        /// </summary>
        public string StartCopy(string sourceUrl, string item, string targetUrl)
        {
            CopyMoveItemTransaction transaction = new CopyMoveItemTransaction(Guid.NewGuid().ToString("N"));
            transaction.SourceUrl = sourceUrl;
            transaction.TargetUrl = targetUrl;
            transaction.Items = new[] { item };
            transaction.HaltOnWarning = true;
            System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.HttpRequest(string.Empty, sourceUrl, string.Empty), new System.Web.HttpResponse(System.IO.TextWriter.Null));
            try
            {
                CopyMoveOperationManager.SetTransaction(transaction, CopyMoveOperation.Copy, true);
            }
            finally
            {
                System.Web.HttpContext.Current = null;
            }
            return transaction.Id;
        }

        public string Describe(string transactionId)
        {
            CopyMoveTransaction transaction = CopyMoveOperationManager.GetTransaction(transactionId);
            return transaction.FileExistsAction + " " + transaction.HaltOnWarning;
        }
    }

    /// <summary>
    /// The copy dialogs' way on from the transaction store: the progress page, the result page with
    /// the file-exists choice, and Continue, which runs the transaction again as the user chose.
    /// </summary>
    [Collection("SharePoint farm")]
    public class ResultDialogTests
    {
        [Fact]
        public void AFileThatExistsAtTheTargetIsAskedAboutAndContinueOverwritesIt()
        {
            using (LegacyPageHost host = new LegacyPageHost(typeof(ResultAppHost)))
            {
                Guid listId;
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    ProcessorFarm.AddDocument(site.RootWeb, "Shared Documents", "Report.txt", "New", "new report");
                    site.RootWeb.Lists.Add("Archive", string.Empty, SPListTemplateType.DocumentLibrary);
                    ProcessorFarm.AddDocument(site.RootWeb, "Archive", "Report.txt", "Old", "old report");
                    listId = site.RootWeb.Lists["Documents"].ID;
                }

                CopyMoveSettings settings = CopyMoveSettings.Load(SPFarm.Local);
                settings.LinksListUrl = string.Empty;
                settings.TemporaryFilesLocation = System.IO.Path.Combine(host.Folder, "temp");
                settings.Update();
                ResultAppHost application = (ResultAppHost)host.Application;
                application.StartBehindTheLicenceCheck();

                string id = application.StartCopy(LegacyPageHost.Url + "Shared Documents", "Report.txt", LegacyPageHost.Url + "Archive");
                string result = "/_layouts/15/brirerel/ResultDialog.aspx?TID=" + id + "&TO=Copy";
                string html = LegacyPageHost.Text(host.Get(result));
                Assert.Contains("already exists at the target", html);
                Assert.Contains("<select name=\"FileExistsAction\"", html);
                Assert.Contains("<option value=\"overwrite\">", html);
                Assert.Contains("ContinueButton", html);
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    Assert.Equal("old report", ProcessorFarm.ReadText(site.RootWeb.GetFile("Archive/Report.txt")));
                }

                ResponseData continued = host.Post(result, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "FileExistsAction", "overwrite" }, { "ContinueButton", "Continue" }
                }));
                Assert.Equal(302, continued.Status);
                Assert.Equal("/_layouts/15/brirerel/ProgressDialog.aspx?TID=" + id + "&TO=Copy", new Uri(LegacyPageHost.Header(continued, "Location")).PathAndQuery);
                Assert.Equal("Overwrite False", application.Describe(id));

                html = LegacyPageHost.Text(host.Get(result));
                Assert.Contains("The selected items were copied.", html);
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    Assert.Equal("new report", ProcessorFarm.ReadText(site.RootWeb.GetFile("Archive/Report.txt")));
                }
            }
        }
    }
}
