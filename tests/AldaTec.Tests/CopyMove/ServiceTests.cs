/*
 * Exercises the copy-move HTTP endpoints through a ServiceHost that wraps a ProcessorFarm. Each
 * test sends requests with host.Send and then checks either the response or the farm's content
 * through SPSite. The first test exports a folder through ProcessorTests.Run, downloads the ZIP
 * from the file handler, uploads it again as multipart data under a new transaction id, and
 * imports that upload into a library on another site collection. The other two tests post a copy
 * to the JSON or SOAP service without a licence, expect an error and check that the target is
 * untouched. The JSON test then runs a licensed copy through the processor and reads its status
 * and result back from CopyMoveServiceBackend.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using AldaTec.CopyMove;
using AldaTec.Host;
using Microsoft.SharePoint;
using Xunit;

namespace AldaTec.Tests.CopyMove
{
    /// <summary>
    /// CopyMove's services served by the host as SharePoint serves them: the ZIP file handler under
    /// _layouts and the JSON service under _vti_bin.
    /// </summary>
    [Collection("SharePoint farm")]
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own farm, disposed
        /// when it ends. The farm's Temporary folder is where exported and uploaded ZIPs are
        /// written and read.
        /// </summary>
        private readonly ProcessorFarm farm = new ProcessorFarm();

        public void Dispose()
        {
            this.farm.Dispose();
        }

        [Fact]
        public void AFolderExportedToAZipIsDownloadedUploadedAgainAndImportedIntoAThirdLibrary()
        {
            using (SPSite site = new SPSite(ProcessorFarm.Root + "/"))
            {
                // Reports is the folder that gets exported, so r.txt must sit inside it for the
                // final check on Archive/Reports/r.txt to find it.
                site.RootWeb.GetFolder("Shared Documents").SubFolders.Add("Reports");
                ProcessorFarm.AddDocument(site.RootWeb, "Shared Documents/Reports", "r.txt", "Report", "report");
            }

            using (SPSite target = new SPSite(ProcessorFarm.Root + "/sites/target"))
            {
                // Creates the empty library that the import writes into.
                target.RootWeb.Lists.Add("Archive", "", SPListTemplateType.DocumentLibrary);
            }

            // An export sets no TargetUrl; the package it writes is read from Temporary as
            // <id>.zip.
            CopyMoveItemTransaction export = new CopyMoveItemTransaction(Guid.NewGuid().ToString("N"));
            export.SourceUrl = ProcessorFarm.Root + "/Shared Documents";
            export.Items = new[] { "Reports" };
            ProcessorTests.Run(this.farm, CopyMoveOperation.Export, export);

            ServiceHost host = new ServiceHost(this.farm);
            // The handler finds the package by the tid query value, which here is the export's
            // transaction id.
            ResponseData download = host.Send("GET", "/_layouts/15/brirerel/CopyMoveZipFile.ashx?tid=" + export.Id, null, null);
            Assert.Equal(200, download.Status);
            // The downloaded body must match, byte for byte, the file the export left in the
            // farm's temporary folder.
            Assert.Equal(File.ReadAllBytes(Path.Combine(this.farm.Temporary, export.Id + ".zip")), download.Body);

            // A fresh id names the uploaded copy, so the import reads a file distinct from the one
            // the export wrote.
            string uploadId = Guid.NewGuid().ToString("N");
            string boundary = "----cmcore" + uploadId;
            // Builds a single-part multipart body by hand: the part header, the raw ZIP bytes,
            // then the closing boundary with its two trailing dashes.
            byte[] upload = Encoding.ASCII.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\"CopyMoveExport.zip\"\r\nContent-Type: application/zip\r\n\r\n")
                .Concat(download.Body)
                .Concat(Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n")).ToArray();
            // Posting with tid=uploadId stores the file as <uploadId>.zip in the temporary folder,
            // which the import below uses as its SourceUrl.
            ResponseData saved = host.Send("POST", "/_layouts/15/brirerel/CopyMoveZipFile.ashx?tid=" + uploadId, "multipart/form-data; boundary=" + boundary, upload);
            Assert.Equal(200, saved.Status);

            // An import takes a local ZIP path as SourceUrl and a library URL as TargetUrl. The
            // exported folder Reports is recreated under Archive.
            CopyMoveItemTransaction import = new CopyMoveItemTransaction(Guid.NewGuid().ToString("N"));
            import.SourceUrl = Path.Combine(this.farm.Temporary, uploadId + ".zip");
            import.TargetUrl = ProcessorFarm.Root + "/sites/target/Archive";
            ProcessorTests.Run(this.farm, CopyMoveOperation.Import, import);

            using (SPSite target = new SPSite(ProcessorFarm.Root + "/sites/target"))
            {
                Assert.Equal("report", ProcessorFarm.ReadText(target.RootWeb.GetFile("Archive/Reports/r.txt")));
            }
        }

        [Fact]
        public void TheJsonServiceRefusesACopyWithoutALicenceAndItsBackEndReportsTheStatusAndResultOfACopy()
        {
            using (SPSite site = new SPSite(ProcessorFarm.Root + "/"))
            {
                ProcessorFarm.AddDocument(site.RootWeb, "Shared Documents", "a.txt", "First", "a one");
            }

            ServiceHost host = new ServiceHost(this.farm);
            // Version answers with a JSON string, so the body is the version wrapped in double
            // quotes.
            ResponseData version = host.Send("GET", "/_vti_bin/brirerel/CopyMoveJSONService.svc/Version", null, null);
            Assert.Equal("\"" + CopyMoveInfo.Version + "\"", ServiceHost.Text(version));

            // The JSON object carries Id, SourceUrl, TargetUrl and Items, the transaction's own
            // member names.
            string json = "{\"Id\":\"" + Guid.NewGuid().ToString("N") + "\",\"SourceUrl\":\"" + ProcessorFarm.Root + "/Shared Documents\",\"TargetUrl\":\""
                + ProcessorFarm.Root + "/sites/target/Shared Documents\",\"Items\":[\"a.txt\"]}";
            ResponseData refused = host.Send("POST", "/_vti_bin/brirerel/CopyMoveJSONService.svc/Copy", "application/json", Encoding.UTF8.GetBytes(json));
            // Any 4xx or 5xx status counts as refused; the target library must then hold no a.txt.
            Assert.True(refused.Status >= 400);
            using (SPSite target = new SPSite(ProcessorFarm.Root + "/sites/target"))
            {
                Assert.False(target.RootWeb.GetFile("Shared Documents/a.txt").Exists);
            }

            CopyMoveItemTransaction transaction = new CopyMoveItemTransaction(Guid.NewGuid().ToString("N"));
            transaction.SourceUrl = ProcessorFarm.Root + "/Shared Documents";
            transaction.TargetUrl = ProcessorFarm.Root + "/sites/target/Shared Documents";
            transaction.Items = new[] { "a.txt" };
            // Skips the service and runs the copy through TransactLicensed, so the back end has a
            // finished transaction to report on.
            this.farm.CreateProcessor().TransactLicensed(CopyMoveOperation.Copy, transaction);

            CopyMoveStatus status;
            CopyMoveResult result;
            // Status and result are both looked up by the transaction's id and returned through
            // out parameters.
            CopyMoveServiceBackend.GetStatus(transaction.Id, out status);
            CopyMoveServiceBackend.GetResult(transaction.Id, out result);

            Assert.NotNull(status);
            Assert.Equal(CopyMoveErrorCode.Success, result.ErrorCode);
            Assert.Equal(1, result.FileCount);
            // A second GetResult for the same id yields null, so reading a result removes it from
            // the back end.
            CopyMoveServiceBackend.GetResult(transaction.Id, out result);
            Assert.Null(result);
        }

        [Fact]
        public void TheSoapServiceRefusesACopyWithoutALicence()
        {
            using (SPSite site = new SPSite(ProcessorFarm.Root + "/"))
            {
                ProcessorFarm.AddDocument(site.RootWeb, "Shared Documents", "a.txt", "First", "a one");
            }

            // A hand-written SOAP 1.1 envelope whose Copy element holds SourceUrl, TargetUrl and
            // Items, with each item serialized as a string element.
            string envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<Copy xmlns=\"http://www.aldatec.example/copymove\"><transaction><SourceUrl>" + ProcessorFarm.Root + "/Shared Documents</SourceUrl><TargetUrl>"
                + ProcessorFarm.Root + "/sites/target/Shared Documents</TargetUrl><Items><string>a.txt</string></Items></transaction></Copy></soap:Body></soap:Envelope>";
            ResponseData refused = new ServiceHost(this.farm).Send("POST", "/_vti_bin/brirerel/CopyMove.asmx", "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(envelope));

            // The refusal comes back as a fault with status 500 whose body names LicenseException.
            Assert.Equal(500, refused.Status);
            Assert.Contains("LicenseException", ServiceHost.Text(refused));
            using (SPSite target = new SPSite(ProcessorFarm.Root + "/sites/target"))
            {
                Assert.False(target.RootWeb.GetFile("Shared Documents/a.txt").Exists);
            }
        }
    }
}
