/*
 * Puts the copy, move, status, result, sample, version and folder-listing operations in front of
 * CopyMoveServiceBackend and SharePoint. Backend failures become WCF WebFaultException replies
 * that carry a CopyMoveServiceError and an HTTP status code. Copy and Move start a job and then
 * read its result back by the transaction id. GetStatus and GetResult look up an existing id and
 * answer 404 when the backend hands back nothing. GetSample and GetItems read the current web from
 * SPContext, so they need a SharePoint request context. Each instance keeps its own logger and
 * relies on the shared application state set up in the constructor.
 */
namespace AldaTec.CopyMove
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;
    using System.ServiceModel;
    using System.ServiceModel.Web;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Client;
    using AldaTec.CopyMove;
    using Microsoft.SharePoint.Utilities;
    using AldaTec.Diagnostics;
    using AldaTec.Licensing;
    using System.Collections.Generic;


    internal class Util
    {
        readonly AldaTec.Diagnostics.ILog log;

        internal Util()
        {
            // The shared application is initialized lazily by the first Util created.
            if (!AldaTec.CopyMove.CopyMoveApplication.IsInitialized)
            {
                AldaTec.CopyMove.CopyMoveApplication.Initialize();
            }

            this.log = AldaTec.Diagnostics.LogManager.GetLogger(typeof(Util));
        }

        internal AldaTec.CopyMove.CopyMoveSiteSettings Settings()
        {
            // Loads and wraps the settings again on every call; nothing is cached here.
            return new CopyMoveSiteSettings(CopyMoveSettings.Load());
        }

        internal AldaTec.CopyMove.CopyMoveResult Copy(AldaTec.CopyMove.CopyMoveItemTransaction transaction)
        {
            // License failures map to 403 Forbidden, so callers can tell them from the 500
            // returned for copy-move and other errors. Unexpected exceptions are logged at Fatal
            // rather than Error. The general Exception clause must stay last, because C# tries
            // catch clauses from top to bottom.
            try
            {
                // Starts the job and returns the result stored under the transaction's own id.
                return
                    CopyMoveServiceBackend.Start(
                        transaction,
                        CopyMoveOperation.Copy,
                        true).GetResult(transaction.Id);
            }
            catch (AldaTec.Licensing.LicenseException exception)
            {
                this.log.Error(exception.Message, exception);
                throw new WebFaultException<CopyMoveServiceError>(
                    new CopyMoveServiceError(exception), HttpStatusCode.Forbidden);
            }
            catch (AldaTec.CopyMove.CopyMoveException exception)
            {
                this.log.Error(exception.Message, exception);
                throw new WebFaultException<CopyMoveServiceError>(
                    new CopyMoveServiceError(exception), HttpStatusCode.InternalServerError);
            }

            catch (Exception exception)
            {
                this.log.Fatal(exception.Message, exception);
                throw new WebFaultException<CopyMoveServiceError>(
                    new CopyMoveServiceError(exception), HttpStatusCode.InternalServerError);
            }
        }

        internal AldaTec.CopyMove.CopyMoveResult Move(AldaTec.CopyMove.CopyMoveItemTransaction transaction)
        {
            try
            {
                // Same flow and error mapping as Copy; the only difference is the Move operation
                // passed to the backend.
                return
                    CopyMoveServiceBackend.Start(
                        transaction,
                        CopyMoveOperation.Move,
                        true).GetResult(transaction.Id);
            }
            catch (AldaTec.Licensing.LicenseException exception)
            {
                this.log.Error(exception.Message, exception);
                throw new WebFaultException<CopyMoveServiceError>(
                    new CopyMoveServiceError(exception), HttpStatusCode.Forbidden);
            }
            catch (AldaTec.CopyMove.CopyMoveException exception)
            {
                this.log.Error(exception.Message, exception);
                throw new WebFaultException<CopyMoveServiceError>(new CopyMoveServiceError(exception), HttpStatusCode.InternalServerError);
            }

            catch (Exception exception)
            {
                this.log.Fatal(exception.Message, exception);
                throw new WebFaultException<CopyMoveServiceError>(new CopyMoveServiceError(exception), HttpStatusCode.InternalServerError);
            }
        }

        internal AldaTec.CopyMove.CopyMoveStatus GetStatus(string transactionId)
        {
            CopyMoveStatus status = null;

            try
            {
                // Any backend exception becomes a 500 logged at Error level, whereas GetResult
                // logs the same case at Fatal.
                CopyMoveServiceBackend.GetStatus(transactionId, out status);
            }
            catch (Exception exception)
            {
                this.log.Error(exception.Message, exception);
                throw new WebFaultException<CopyMoveServiceError>(new CopyMoveServiceError(exception), HttpStatusCode.InternalServerError);
            }

            // A null status with no exception means the id is unknown, which is reported as 404.
            if (status == null)
            {
                // The fault message here is a fixed string, unlike the other faults, which wrap
                // the caught exception.
                throw new WebFaultException<CopyMoveServiceError>(new CopyMoveServiceError("Transaction not found"), HttpStatusCode.NotFound);
            }

            return status;
        }

        internal AldaTec.CopyMove.CopyMoveResult GetResult(string transactionId)
        {
            CopyMoveResult result = null;

            try
            {
                CopyMoveServiceBackend.GetResult(transactionId, out result);
            }
            catch (Exception exception)
            {
                this.log.Fatal(exception.Message, exception);
                throw new WebFaultException<CopyMoveServiceError>(new CopyMoveServiceError(exception), HttpStatusCode.InternalServerError);
            }
            // A null result with no exception means the id is unknown, which is reported as 404.
            if (result == null)
            {
                throw new WebFaultException<CopyMoveServiceError>(new CopyMoveServiceError("Transaction not found"), HttpStatusCode.NotFound);
            }

            return result;
        }
        internal AldaTec.CopyMove.CopyMoveItemTransaction GetSample()
        {
            // Each sample gets a new 32-character id.
            CopyMoveItemTransaction transaction = new CopyMoveItemTransaction(Guid.NewGuid().ToString("N"));
            // Both URLs are built from the current web's URL, so this needs an SPContext. The
            // sample is only returned; this method does not start a job with it.
            transaction.SourceUrl = SPUrlUtility.CombineUrl(SPContext.Current.Web.Url, "Shared Documents");
            transaction.TargetUrl = SPUrlUtility.CombineUrl(SPContext.Current.Web.Url, "Shared Documents/Folder");
            transaction.Items = new string[] { "Document.pdf", "Document.docx" };
            transaction.IncludeVersions = true;
            transaction.IncludeTimestamps = true;
            transaction.IncludeUserInfo = true;
            transaction.IncludeSecurity = false;
            transaction.HaltOnWarning = true;
            transaction.FileExistsAction = CopyMoveFileExistsAction.Overwrite;
            transaction.EnforceRequiredFieldValues = true;
            transaction.ExcludeProperties = new string[] { "Field1", "Field2" };
            return transaction;
        }

        internal string GetVersion()
        {
            // Returns the version in its default string form.
            return CopyMoveInfo.Version.ToString();
        }

        /// <summary>
        /// Lists the contents of a folder in the current web; the folder URL may be server-relative
        /// or absolute.
        /// </summary>
        internal AldaTec.CopyMove.CopyMoveItem[] GetItems(string folderUrl)
        {
            try
            {
                // The URL is logged as received, before any scheme is trimmed off.
                this.log.Debug("CopyMoveService.GetItems, folderUrl='{0}'", folderUrl);
                return GetFolderItems(SPContext.Current.Web, folderUrl);
            }
            catch (ArgumentException exception)
            {
                this.log.Error(exception.Message, exception);
                // Failures here are logged and rethrown unchanged, not wrapped in a service fault
                // like the copy and move errors.
                throw;
            }
            catch (IOException exception)
            {
                this.log.Error(exception.Message, exception);
                throw;
            }
            catch (SPException exception)
            {
                this.log.Error(exception.Message, exception);
                throw;
            }
            catch (Exception exception)
            {
                this.log.Fatal(exception.Message, exception);
                throw;
            }
        }

        CopyMoveItem[] GetFolderItems(SPWeb web, string folderUrl)
        {
            // Entries keep the order in which the query returns them.
            List<CopyMoveItem> items = new List<CopyMoveItem>();
            int schemeIndex = folderUrl.IndexOf("://");
            SPFolder folder;

            // The scheme must be at most 7 characters, which covers schemes such as "ftp" and
            // "https".
            if (schemeIndex > 0 && schemeIndex < 8 /* FTP */)
            {
                // The search starts after "://", so the host's first slash begins the path; an
                // absolute URL with no path is kept whole.
                int pathIndex = folderUrl.IndexOf('/', schemeIndex + 3);
                if (pathIndex > 0)
                {
                    folderUrl = folderUrl.Substring(pathIndex);
                }
            }

            folder = web.GetFolder(folderUrl);  // Cannot be null.
            // A folder outside any list has an empty list id and yields an empty array.
            if (folder.ParentListId != Guid.Empty)
            {
                // Looks up the folder's containing list by its id on the same web.
                SPList list = web.Lists[folder.ParentListId];
                // Returns at most 100 items per folder and does not page.
                SPQuery query = new SPQuery() { RowLimit = 100, Folder = folder };

                foreach (SPListItem item in list.GetItems(query))
                {
                    // Only the id, unique id, URL and title are copied from each returned list
                    // item.
                    CopyMoveItem entry = new CopyMoveItem()
                    {
                        Id = item.ID,
                        UniqueId = item.UniqueId,
                        Url = item.Url,
                        Title = item.Title
                    };
                    items.Add(entry);
                }
            }
            // Return the result from the web service.
            return items.ToArray();
        }
    }
}
