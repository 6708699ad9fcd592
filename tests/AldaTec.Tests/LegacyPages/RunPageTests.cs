/*
 * Checks the Run page and the pages that follow a job. The host is built on LegacyAppHost so that
 * a test can start a job inside the ASP.NET AppDomain and read its state. A Copy posted without a
 * licence redirects to Error.aspx with the licence refusal. A job the processor refuses reports
 * Error to the progress callback, is listed on the Error page and is then gone from the cache.
 * Warnings added to a job are listed on Warning.aspx, whose Continue leads back to Run.aspx and
 * stops the job from halting at warnings. A job run behind the licence check copies the file and
 * reports 100.
 */
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;
using AldaTec.Host;
using Xunit;

namespace AldaTec.Tests.LegacyPages
{
    /// <summary>
    /// The legacy Run page and the pages that follow a job (Error, Warning): the licence refusal
    /// before anything runs, the progress callback, the errors and warnings of a job and the
    /// continuation after the warnings.
    /// </summary>
    [Collection("SharePoint farm")]
    public class RunPageTests
    {
        private const string Folder = "/_layouts/brirerel/CopyMove/";
        /// <summary>
        /// Source is the Documents library by its folder URL. Target is an Archive library, which
        /// only the last test creates.
        /// </summary>
        private const string Source = LegacyPageHost.Url + "Shared Documents";
        private const string Target = LegacyPageHost.Url + "Archive";

        [Fact]
        public void WithoutALicenceTheRunPageStartsNothingAndTheErrorPageShowsTheLicenceRefusal()
        {
            using (LegacyPageHost host = new LegacyPageHost(typeof(LegacyAppHost)))
            {
                // The form is posted straight to Run.aspx without view state, as the Copy page
                // would post it. Nothing runs without a licence, so the item it names need not
                // exist.
                ResponseData run = host.Post(Folder + "Run.aspx?Operation=Copy", new Dictionary<string, string>
                {
                    { "SourceUrl", Source },
                    { "TargetUrl", Target },
                    { "SelectedItems", "/Shared Documents/Report.txt" }
                });

                Assert.Equal(302, run.Status);
                string location = LegacyPageHost.Header(run, "Location");
                Assert.Contains("Error.aspx?id=", location);

                // Only the part of Location from Error.aspx onward is kept and placed under the
                // pages folder, so an absolute or a relative Location both work.
                string error = LegacyPageHost.Text(host.Get(Folder + location.Substring(location.IndexOf("Error.aspx"))));
                Assert.Contains("License error", error);
                Assert.Contains("The license is not valid.", error);
            }
        }

        [Fact]
        public void AJobRefusedByTheProcessorIsReportedByTheProgressCallbackAndListedOnTheErrorPage()
        {
            using (LegacyPageHost host = new LegacyPageHost(typeof(LegacyAppHost)))
            {
                // With false, RunJob does not go through TransactLicensed, and this test expects
                // that job to end in a licence error.
                string id = ((LegacyAppHost)host.Application).RunJob(Source, Target, new string[0], false);

                string html = LegacyPageHost.Text(host.Get(Folder + "Run.aspx?JobId=" + id));
                Dictionary<string, string> callback = LegacyPageHost.PostBackForm(html, new Dictionary<string, string>());
                callback["__CALLBACKID"] = "__Page";
                // __CALLBACKID and __CALLBACKPARAM turn the post into a client callback to the
                // page itself, asking for the job's progress. The answer ends in Progress:
                // followed by the state.
                callback["__CALLBACKPARAM"] = "Progress:" + id;
                Assert.EndsWith("Progress:Error", LegacyPageHost.Text(host.Post(Folder + "Run.aspx?JobId=" + id, callback)));

                string error = LegacyPageHost.Text(host.Get(Folder + "Error.aspx?JobId=" + id));
                Assert.Contains("<li class=\"ms-descriptiontext\">", error);
                Assert.Contains("License error: The license is not valid.", error);
                Assert.Contains("href=\"" + Target + "\"", error);
                // RunsDetailed returns null when no ExecutionContext is cached under the id, so
                // the job is no longer held once its errors have been shown.
                Assert.Null(((LegacyAppHost)host.Application).RunsDetailed(id));
            }
        }

        [Fact]
        public void TheWarningPageListsAJobsWarningsAndContinuesItWithoutStoppingAtThem()
        {
            using (LegacyPageHost host = new LegacyPageHost(typeof(LegacyAppHost)))
            {
                string id = ((LegacyAppHost)host.Application).RunJob(Source, Target, new[] { "Report.txt loses its version history", "Minutes.docx loses its content type" }, false);

                string html = LegacyPageHost.Text(host.Get(Folder + "Warning.aspx?JobId=" + id));
                // The count 2 in the message is the number of warnings passed to RunJob.
                Assert.Contains("The operation reported 2 warnings.", html);
                Assert.Contains("Minutes.docx loses its content type", html);

                // continueButton is the only value given, and PostBackForm adds the page's view
                // state to it.
                ResponseData continued = host.Post(Folder + "Warning.aspx?JobId=" + id, LegacyPageHost.PostBackForm(html, new Dictionary<string, string> { { "continueButton", "Continue" } }));

                Assert.Equal(302, continued.Status);
                Assert.Equal("/_layouts/brirerel/CopyMove/Run.aspx?JobId=" + id, LegacyPageHost.Header(continued, "Location"));
                // false means that, after Continue, the job no longer stops at warnings.
                Assert.False(((LegacyAppHost)host.Application).RunsDetailed(id));
            }
        }
    

        [Fact]
        public void BehindTheLicenceCheckTheJobCopiesTheItemsAndTheProgressCallbackReportsItsEnd()
        {
            using (LegacyPageHost host = new LegacyPageHost(typeof(LegacyAppHost)))
            {
                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    // Both the source file and the Archive target must exist before the job runs,
                    // because it copies every item of the source (SelectedItems set to *).
                    site.RootWeb.Lists["Documents"].RootFolder.Files.Add("Report.txt", Encoding.UTF8.GetBytes("report"));
                    site.RootWeb.Lists.Add("Archive", "", SPListTemplateType.DocumentLibrary);
                }

                string id = ((LegacyAppHost)host.Application).RunJob(Source, Target, new string[0], true);

                using (SPSite site = new SPSite(LegacyPageHost.Url))
                {
                    // The file is already in Archive here, because RunJob's licensed run finishes
                    // before RunJob returns.
                    Assert.True(site.RootWeb.GetFile("Archive/Report.txt").Exists);
                }
                string html = LegacyPageHost.Text(host.Get(Folder + "Run.aspx?JobId=" + id));
                Dictionary<string, string> callback = LegacyPageHost.PostBackForm(html, new Dictionary<string, string>());
                callback["__CALLBACKID"] = "__Page";
                callback["__CALLBACKPARAM"] = "Progress:" + id;
                string answer = LegacyPageHost.Text(host.Post(Folder + "Run.aspx?JobId=" + id, callback));
                // If the first callback answers with a message step instead of the end, a second
                // callback is sent, and that one retry must reach 100.
                if (answer.Contains("Progress:Message_"))
                {
                    answer = LegacyPageHost.Text(host.Post(Folder + "Run.aspx?JobId=" + id, callback));
                }
                Assert.EndsWith("Progress:100", answer);
            }
        }
    }
}
