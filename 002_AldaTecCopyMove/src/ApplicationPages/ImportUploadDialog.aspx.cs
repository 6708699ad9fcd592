namespace AldaTec.CopyMove.ApplicationPages
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Web.Configuration;
    using System.Web.UI.WebControls;
    using Diagnostics;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using Platform;

    /// <summary>
    /// Provides functionality for uploading zipped exports to the current web.
    /// </summary>
    ///
    public class ImportUploadDialog : DialogPage
    {
        protected Literal DescriptionLiteral;

        protected FileUpload ZipFileUpload;

        protected Button NextButton;

        private readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// The upload's name in the temporary files location: the transaction id, which the
        /// chunked upload writes its pieces under.
        /// </summary>
        private string Target
        {
            get { return this.TransactionInfo.Id; }
        }

        /// <summary>
        /// The folder the package is imported into: the folder the dialog was opened on.
        /// </summary>
        private string TargetUrl
        {
            get { return this.GetSourceFolderUrl(); }
        }

        private Guid TargetListId
        {
            get { return this.TransactionInfo.ListId; }
        }

        /// <summary>
        /// Initializes a new instance of the ImportUploadDialog class.
        /// </summary>
        ///
        public ImportUploadDialog()
        {
            Init += PageInit;
            Load += PageLoad;
        }

        /// <summary>
        /// Handles the Init event of the Page control.
        /// </summary>
        ///
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        ///
        /// <param name="e">
        /// An EventArgs that contains the event data.
        /// </param>
        ///
        private void PageInit(
            object sender,
            EventArgs e)
        {
            this.NextButton.Click += this.NextButtonClick;
        }

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        ///
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        ///
        /// <param name="e">
        /// An EventArgs that contains the event data.
        /// </param>
        ///
        private void PageLoad(
            object sender,
            EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                this.LoadData();
            }
        }

        /// <summary>
        /// Handles the Click event of the NextButton control.
        /// </summary>
        ///
        /// <param name="sender">
        /// The source of the event.
        /// </param>
        ///
        /// <param name="e">
        /// An EventArgs that contains the event data.
        /// </param>
        ///
        private void NextButtonClick(
            object sender,
            EventArgs e)
        {
            this.log.Debug("ImportUploadDialog.NextButtonClick");
            this.GenerateStorageRequest();
            // A file in Request.Files means the whole ZIP came in this post; otherwise the chunk
            // files already written to temporary storage under the same GUID are joined.
            if (this.ZipFileUpload != null && this.ZipFileUpload.HasFile)
            {
                // The first lot of UI code would put the entire uploaded file on the web server before redirecting.
                this.log.Debug("Legacy ZIP Upload");
                this.ReceiveFile(this.Target);
            }
            else
            {
                this.log.Debug("Chunked ZIP Upload");
                this.JoinFile(this.Target);
            }

            // This runs after either path, so the joined or saved ZIP must exist under Target
            // before extraction; the redirect happens only when extraction succeeded.
            if (this.LoadItems(this.Target))
            {
                this.RedirectDialogLocation("~site/~layouts/brirerel/ImportItemsDialog.aspx", this.TargetUrl);
            }
        }

        /// <summary>
        /// Loads data into the page.
        /// </summary>
        ///
        private void LoadData()
        {
            var web = SPContext.Current.Web;
            // An empty GUID means no list id was passed, so the context list is used for the
            // description text.
            var list = this.TargetListId != default(Guid) ? web.Lists[this.TargetListId] : SPContext.Current.List;

            this.DescriptionLiteral.Text = ImportUploadDialog.GetResourceText(list, "Description");

            long maxRequestLength = 0;

            // MaxRequestLength is configured in kilobytes; it is sent to the browser in bytes, so
            // 4096 becomes 4194304. If the section cannot be read, 0 is sent.
            var httpRuntimeSection = ConfigurationManager.GetSection("system.web/httpRuntime") as HttpRuntimeSection;
            if (httpRuntimeSection != null)
            {
                maxRequestLength = httpRuntimeSection.MaxRequestLength * 1024;
            }

            // The key check stops a second registration of the same variable when this runs more
            // than once for the page.
            if (!SPPageContentManager.IsClientScriptBlockRegistered(Page, GetType(), "MaxRequestLength"))
            {
                string scriptBlock = string.Format("var MaxRequestLength={0};", maxRequestLength);
                SPPageContentManager.RegisterClientScriptBlock(Page, GetType(), "MaxRequestLength", scriptBlock);
            }
        }

        /// <summary>
        /// Receives the entire file in the Request.Files collection.
        /// </summary>
        ///
        /// <param name="guid">
        /// A string containing the GUID to use for the resulting zip file.
        /// </param>
        ///
        private void ReceiveFile(string guid)
        {
            // File writes to the temporary location run under the process account, so the
            // signed-in user's rights do not govern the disk access.
            BRIRERELHelper.RunAsProcessAccount(() => this.SaveFile(guid));
        }

        /// <summary>
        /// Joins all the chunk slices together into the resulting file.
        /// </summary>
        ///
        /// <param name="guid">
        /// A string containing the GUID to use for the resulting zip file.
        /// </param>
        ///
        private void JoinFile(string guid)
        {
            BRIRERELHelper.RunAsProcessAccount(() => this.ConcatenateChunks(guid));
        }

        /// <summary>
        /// Loads the data to be copied / moved from the zip file into the temporary data area.
        /// </summary>
        ///
        /// <param name="guid">
        /// A string containing the GUID to use for the resulting zip file.
        /// </param>
        ///
        /// <returns>
        /// true if it succeeds, false if it fails.
        /// </returns>
        ///
        private bool LoadItems(string guid)
        {
            bool result = false;
            BRIRERELHelper.RunAsProcessAccount(() => result = this.LoadZipFile(guid));
            if (!result)
            {
                this.SetErrorStatus(Resources.GetText("ImportUploadPage_InvalidZipFileError_Text"));
            }

            return result;
        }

        /// <summary>
        /// Saves the entire uploaded file to the temporary directory.
        /// </summary>
        ///
        /// <param name="guid">
        /// The GUID to use for the resulting zip file.
        /// </param>
        ///
        private void SaveFile(string guid)
        {
            // The GUID becomes part of a file path, so anything that does not parse as a GUID is
            // rejected before a path is built from it.
            ImportUploadDialog.EnsureGuid(guid);

            string fileName = guid + ".zip";
            string resultUrl = Path.Combine(Settings.TemporaryFilesLocation, fileName);

            using (Stream fileContent = this.ZipFileUpload.FileContent)
            {
                this.SaveFile(fileContent, resultUrl);
            }
        }

        /// <summary>
        /// Save a file to the specified path.
        /// </summary>
        ///
        /// <param name="fileContent">
        /// Content of the file.
        /// </param>
        ///
        /// <param name="resultUrl">
        /// The result URL.
        /// </param>
        ///
        private void SaveFile(Stream fileContent, string resultUrl)
        {
            // The upload stream is copied in 32 KB blocks so the whole file is never held in
            // memory; FileMode.Create overwrites an earlier ZIP with the same GUID.
            var buffer = new byte[32 * 1024];

            using (Stream file = new FileStream(resultUrl, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                int read;
                while ((read = fileContent.Read(buffer, 0, buffer.Length)) > 0)
                {
                    file.Write(buffer, 0, read);
                }
            }
        }

        /// <summary>
        /// Concatenate all chunks into the result file.
        /// </summary>
        ///
        /// <param name="guid">
        /// The GUID to use for the resulting zip file.
        /// </param>
        ///
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage(
            "SPCAF.Rules.SupportabilityGroup",
            "SPC030207:DoNotWriteToFileSystem",
            Justification = "By design - temporary disk storage is required for ZIP file upload.")]
        private void ConcatenateChunks(string guid)
        {
            ImportUploadDialog.EnsureGuid(guid);

            string zipFile = guid + ".zip";
            string resultUrl = Path.Combine(Settings.TemporaryFilesLocation, zipFile);

            // Chunk files are found by the GUID prefix, and the ordinal sort sets the join order,
            // so chunk names must sort in upload order.
            string wildcard = guid + "*.zip.chunk";
            string[] chunkFilenames = Directory.GetFiles(
                    Settings.TemporaryFilesLocation,
                    wildcard,
                    SearchOption.TopDirectoryOnly);

            Array.Sort(chunkFilenames);

            FileStream chunkFile = null;
            FileStream resultFile = null;

            try
            {
                // CreateNew throws if the result ZIP already exists, so a second join for the same
                // GUID fails rather than appending. With no chunks found, an empty ZIP is created.
                resultFile = new FileStream(resultUrl, FileMode.CreateNew, FileAccess.Write);

                var buffer = new byte[64 * 1024];
                foreach (string chunkFilename in chunkFilenames)
                {
                    chunkFile = new FileStream(chunkFilename, FileMode.Open, FileAccess.Read);
                    // Each read takes at most 1024 bytes even though the buffer holds 64 KB.
                    int bytesRead = chunkFile.Read(buffer, 0, 1024);
                    while (bytesRead > 0)
                    {
                        resultFile.Write(buffer, 0, bytesRead);
                        bytesRead = chunkFile.Read(buffer, 0, 1024);
                    }

                    resultFile.Flush();
                    chunkFile.Dispose();
                    chunkFile = null;
                }

                resultFile.Flush();

                // Chunks are deleted only after every chunk has been written; if any step throws,
                // they stay on disk.
                foreach (string chunkFilename in chunkFilenames)
                {
                    File.Delete(chunkFilename);
                }
            }
            finally
            {
                if (resultFile != null)
                {
                    resultFile.Dispose();
                }

                // chunkFile is set back to null after each chunk, so this disposes only a chunk
                // left open when an exception was thrown.
                if (chunkFile != null)
                {
                    chunkFile.Dispose();
                }
            }
        }

        /// <summary>
        /// Extracts the specified zip file into the temporary data area.
        /// </summary>
        ///
        /// <param name="guid">
        /// The GUID to use for the resulting zip file.
        /// </param>
        ///
        /// <returns>
        /// true if it succeeds, false if the file is not a valid zip file.
        /// </returns>
        ///
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage(
            "SPCAF.Rules.SupportabilityGroup",
            "SPC030207:DoNotWriteToFileSystem",
            Justification = "By design - temporary disk storage is required for ZIP file extraction.")]
        private bool LoadZipFile(string guid)
        {
            ImportUploadDialog.EnsureGuid(guid);

            string zipFile = guid + ".zip";
            string zipPath = Path.Combine(Settings.TemporaryFilesLocation, zipFile);
            string outputFolder = Path.Combine(Settings.TemporaryFilesLocation, guid);

            try
            {
                // Only InvalidDataException is caught and shown as an invalid ZIP; other errors
                // propagate. The ZIP is deleted only after extraction succeeds.
                CopyMovePackager.ExtractPackage(outputFolder, zipPath);
                File.Delete(zipPath);
                return true;
            }
            catch (InvalidDataException)
            {
                // LoadItems shows the error on the request's thread: the process account's code
                // runs on a thread of its own, without the page's context.
            }

            return false;
        }

        /// <summary>
        /// Ensures that the specified value is a GUID.
        /// </summary>
        ///
        /// <param name="guid">
        /// The value to check.
        /// </param>
        ///
        private static void EnsureGuid(string guid)
        {
            Guid value;
            if (!Guid.TryParse(guid, out value))
            {
                throw new ArgumentException("The value is not a valid GUID.", "guid");
            }
        }

        /// <summary>
        /// Create the temporary storage area.
        /// </summary>
        ///
        private void GenerateStorageRequest()
        {
            BRIRERELHelper.RunAsProcessAccount(this.CreateTemporaryStorage);
        }

        /// <summary>
        /// Create the directories that contain the specified path.
        /// </summary>
        ///
        /// <param name="path">
        /// Full pathname of the file.
        /// </param>
        ///
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage(
            "SPCAF.Rules.SupportabilityGroup",
            "SPC030207:DoNotWriteToFileSystem",
            Justification = "By design - temporary disk storage is required for ZIP file upload.")]
        private void CreateDirectoryTree(string path)
        {
            // Directory.CreateDirectory also builds any missing parent folders.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Gets the resource text.
        /// </summary>
        ///
        /// <param name="list">
        /// The list.
        /// </param>
        ///
        /// <param name="name">
        /// The name.
        /// </param>
        ///
        /// <param name="args">
        /// A variable-length parameters list containing arguments.
        /// </param>
        ///
        /// <returns>
        /// A string.
        /// </returns>
        ///
        private static string GetResourceText(SPList list, string name, params object[] args)
        {
            string resourceKey = "ImportUploadPage_";
            // Document libraries use keys with a DocumentLibrary_ segment, e.g.
            // ImportUploadPage_DocumentLibrary_Description; other lists use
            // ImportUploadPage_Description.
            if (list.BaseType == SPBaseType.DocumentLibrary)
            {
                resourceKey += "DocumentLibrary_";
            }

            resourceKey += name;

            return Resources.GetText(resourceKey, args);
        }

        /// <summary>
        /// Creates the temporary storage folder.
        /// </summary>
        ///
        private void CreateTemporaryStorage()
        {
            this.CreateDirectoryTree(Settings.TemporaryFilesLocation);
        }
    }
}
