using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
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
    /// The host's ASP.NET application in which the tests run a stored transaction through the
    /// processor behind its licence check, and which tells what the store holds.
    /// </summary>
    public class ResultAppHost : AppHost
    {
        /// <summary>
        /// Stores a copy that halts on warnings, as the services hand theirs on, without starting it,
        /// and runs it behind the licence check.
        /// </summary>
        public string StartCopy(string sourceUrl, string item, string targetUrl, bool enforceRequiredFieldValues)
        {
            CopyMoveItemTransaction transaction = new CopyMoveItemTransaction(Guid.NewGuid().ToString("N"));
            transaction.SourceUrl = sourceUrl;
            transaction.TargetUrl = targetUrl;
            transaction.Items = new[] { item };
            transaction.HaltOnWarning = true;
            transaction.EnforceRequiredFieldValues = enforceRequiredFieldValues;
            CopyMoveOperationManager.SetTransaction(transaction, CopyMoveOperation.Copy, false);
            this.RunBehindTheLicenceCheck(transaction.Id);
            return transaction.Id;
        }

        /// <summary>
        /// Runs the stored transaction through a processor behind the licence check, in a request of
        /// its source site as a dialog does, and hands the processor and its id to the store.
        /// </summary>
        public void RunBehindTheLicenceCheck(string transactionId)
        {
            CopyMoveItemTransaction transaction = (CopyMoveItemTransaction)CopyMoveOperationManager.GetTransaction(transactionId);
            System.Web.HttpContext.Current = new System.Web.HttpContext(new System.Web.HttpRequest(string.Empty, transaction.SourceUrl, string.Empty), new System.Web.HttpResponse(System.IO.TextWriter.Null));
            try
            {
                CopyMoveProcessor processor = new CopyMoveProcessor();
                HandToTheStore(transactionId, processor, processor.TransactLicensed(CopyMoveOperation.Copy, transaction));
            }
            finally
            {
                System.Web.HttpContext.Current = null;
            }
        }

        /// <summary>
        /// Puts the processor and its id into the stored transaction, as the store's own start does.
        /// </summary>
        private static void HandToTheStore(string transactionId, CopyMoveProcessor processor, string processorId)
        {
            object stored = ((IDictionary)typeof(CopyMoveOperationManager).GetField("transactions", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[transactionId];
            stored.GetType().GetProperty("Processor", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stored, processor);
            stored.GetType().GetProperty("ProcessorId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(stored, processorId);
        }

        public string Describe(string transactionId)
        {
            CopyMoveTransaction transaction = CopyMoveOperationManager.GetTransaction(transactionId);
            CopyMoveItemTransaction items = transaction as CopyMoveItemTransaction;
            return transaction.FileExistsAction + " " + transaction.HaltOnWarning + (items != null && items.DefaultFieldValues != null ? " " + string.Join(",", items.DefaultFieldValues) : string.Empty);
        }
    }

    /// <summary>
    /// The copy dialogs' way on from the transaction store: the result page of a copy run behind the
    /// licence check, with the file-exists choice or the required values, and Continue, which stores
    /// the user's choice with the transaction before its restart meets the licence check.
    /// </summary>
    [Collection("SharePoint farm")]
    public class ResultDialogTests
    {
        [Fact]
        public void AFileThatExistsAtTheTargetIsAskedAboutAndContinueKeepsTheChoiceToOverwrite()
        {
            using (LegacyPageHost host = new LegacyPageHost(typeof(ResultAppHost)))
            {
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    ProcessorFarm.AddDocument(site.RootWeb, "Shared Documents", "Report.txt", "New", "new report");
                    site.RootWeb.Lists.Add("Archive", string.Empty, SPListTemplateType.DocumentLibrary);
                    ProcessorFarm.AddDocument(site.RootWeb, "Archive", "Report.txt", "Old", "old report");
                }

                ResultAppHost application = WithSettings(host);

                string id = application.StartCopy(LegacyPageHost.Url + "Shared Documents", "Report.txt", LegacyPageHost.Url + "Archive", false);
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
                Assert.Equal(200, continued.Status);
                Assert.Contains("The license is not valid.", LegacyPageHost.Text(continued));
                Assert.Equal("Overwrite False", application.Describe(id));
            }
        }

        [Fact]
        public void ARequiredFieldWithoutValueIsAskedForAndItsValueGoesWithTheTransaction()
        {
            using (LegacyPageHost host = new LegacyPageHost(typeof(ResultAppHost)))
            {
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    ProcessorFarm.AddDocument(site.RootWeb, "Shared Documents", "Report.txt", "New", "new report");
                    site.RootWeb.Lists.Add("Archive", string.Empty, SPListTemplateType.DocumentLibrary);
                    site.RootWeb.Lists["Archive"].Fields.Add("Code", SPFieldType.Text, true);
                }

                ResultAppHost application = WithSettings(host);

                string id = application.StartCopy(LegacyPageHost.Url + "Shared Documents", "Report.txt", LegacyPageHost.Url + "Archive", true);
                string result = "_layouts/15/brirerel/ResultDialog.aspx?TID=" + id + "&TO=Copy";
                ResponseData unchanged = FromProgressPage(host, result, id);
                Assert.Equal(302, unchanged.Status);
                string required = new Uri(LegacyPageHost.Header(unchanged, "Location")).PathAndQuery;
                Assert.StartsWith("/_layouts/15/brirerel/RequiredValuesDialog.aspx?TID=" + id, required);

                string html = LegacyPageHost.Text(host.Get(required));
                Assert.Contains("<td>Code</td>", html);
                Assert.Contains("RequiredFieldValue_Code$TextField", html);
                ResponseData continued = host.Post(required, LegacyPageHost.PostBackForm(html, new Dictionary<string, string>
                {
                    { "TextField", "A-17" }, { "ContinueButton", "Continue" }
                }));
                Assert.Contains("The license is not valid.", LegacyPageHost.Text(continued));
                Assert.Equal("Default True Code=A-17", application.Describe(id));

                application.RunBehindTheLicenceCheck(id);
                Assert.Contains("The selected items were copied.", LegacyPageHost.Text(FromProgressPage(host, result, id)));
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    Assert.Equal("A-17", site.RootWeb.GetFile("Archive/Report.txt").Item["Code"]);
                }
            }
        }

        private static ResultAppHost WithSettings(LegacyPageHost host)
        {
            CopyMoveSettings settings = CopyMoveSettings.Load(SPFarm.Local);
            settings.LinksListUrl = string.Empty;
            settings.TemporaryFilesLocation = System.IO.Path.Combine(host.Folder, "temp");
            settings.Update();
            return (ResultAppHost)host.Application;
        }

        /// <summary>
        /// The result page as the progress page opens it: the browser names the progress page as the
        /// referrer, which the result page hands on as the page to return to.
        /// </summary>
        private static ResponseData FromProgressPage(LegacyPageHost host, string result, string id)
        {
            return host.Get(result, LegacyPageHost.Url + "_layouts/15/brirerel/ProgressDialog.aspx?TID=" + id + "&TO=Copy");
        }
    }
}
