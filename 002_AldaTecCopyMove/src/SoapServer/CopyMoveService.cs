/*
 * A SOAP web service that runs copy and move transactions for the calling user and reports their
 * progress. Copy and Move log, check the license and hand off to DoCopyMove. DoCopyMove picks the
 * transaction id and reads the user and culture from the SharePoint context. It then registers a
 * ProcessCopyMove in the shared application cache under that id, runs it on a new thread, waits
 * for it, and builds the result from the ItemProcessor counters. GetStatus looks the id up in the
 * same cache, so it finds a transaction only while DoCopyMove is running it.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

using AldaTec.Common;
using AldaTec.Diagnostics;
using AldaTec.Licensing;
using AldaTec.Xml;
using AldaTec.Platform;
using AldaTec.Platform.SoapServer;

namespace AldaTec.CopyMove.SoapServer 
{
	[WebService(Namespace="http://www.aldatec.example/copymove")]
	[WebServiceBinding(ConformsTo=WsiProfiles.BasicProfile1_1)]
	public class CopyMoveService : BRIRERELWebService 
	{
		private static readonly ILog _log = LogManager.GetLogger("CopyMoveService");

		/// <summary>
		/// This lock is static, so every service instance locks the same object around the cache
		/// check, the insert and the removal.
		/// </summary>
		private static Object syncLock = new Object();

		/// <summary>
		/// Only logs; the context URLs are read only when debug logging is on.
		/// </summary>
		public CopyMoveService()
		{
			_log.Debug("Initializing CopyMove Web Service");
			if ( _log.IsDebugEnabled && SPContext.Current != null )
			{
				SPSite site = SPContext.Current.Site;
				if ( site != null )
				{
					_log.Debug("  SPSite context: " + site.Url);
				}
				SPWeb web = SPContext.Current.Web;
				if ( web != null )
				{
					_log.Debug("  SPWeb context: " + web.Url);
				}
			}
		}

		/// <summary>
		/// LicenseException and CopyMoveException are rethrown without logging; any other exception
		/// is logged and rethrown with its stack trace kept.
		/// </summary>
		[WebMethod]
		public CopyMoveResult Copy(CopyMoveTransaction transaction)
		{
			try
			{
				if ( _log.IsDebugEnabled )
				{
					_log.Debug("Copy, transaction=" + XmlHelper.ToXml(transaction, false));
				}
				else
				{
					_log.Info("Copy");
				}
		
				// The license is checked before any work starts or any cache entry is made, so a
				// failed check leaves nothing behind.
				VerifyLicense();
                CopyMoveResult result = DoCopyMove(OperationType.Copy, transaction);

				if ( _log.IsDebugEnabled )
				{
					_log.Debug("Copy, result=" + XmlHelper.ToXml(result, false));
				}
				else
				{
					_log.Info("Copy");
				}
				return result;
			}
			catch (LicenseException)
			{
				throw;
			}
			catch (CopyMoveException)
			{
				throw;
			}
			catch (Exception e)
			{
				_log.Error(e.Message, e);
				throw;
			}
		}

		/// <summary>
		/// Follows the same flow as Copy, with OperationType.Move.
		/// </summary>
		[WebMethod]
		public CopyMoveResult Move(CopyMoveTransaction transaction)
		{
			try
			{
				if ( _log.IsDebugEnabled )
				{
					_log.Debug("Move, transaction=" + XmlHelper.ToXml(transaction, false));
				}
				else
				{
					_log.Info("Move");
				}

				VerifyLicense();
                CopyMoveResult result = DoCopyMove(OperationType.Move, transaction);

				if ( _log.IsDebugEnabled )
				{
					_log.Debug("Move, result=" + XmlHelper.ToXml(result, false));
				}
				else
				{
					_log.Info("Move");
				}
                return result;
			}
			catch (LicenseException)
			{
				throw;
			}
			catch (CopyMoveException)
			{
				throw;
			}
			catch (Exception e)
			{
				_log.Error(e.Message, e);
				throw;
			}
		}

		/// <summary>
		/// Returns null when the id is not in the cache: the transaction never started, has already
		/// finished and been removed, or the cached entry is not a ProcessCopyMove (the as cast
		/// gives null).
		/// </summary>
		[WebMethod]
        public CopyMoveStatus GetStatus(string transactionId)
        {
			try
			{
				if ( _log.IsDebugEnabled )
				{
					_log.Debug("GetStatus, transactionId=" + transactionId);
				}

                CopyMoveStatus status = null;
                ProcessCopyMove op = BRIRERELApplication.Cache[transactionId] as ProcessCopyMove;
                if (op != null)
                {
                    status = new CopyMoveStatus();
                    // The percentage and the processed bytes; the other status fields stay 0.
                    status.ProgressPct = op.ItemProcessor.ProgressPct;
                    status.ProgressByteCount = op.ItemProcessor.ProcessedByteCount;
                }

				if ( _log.IsDebugEnabled )
				{
					_log.Debug("GetStatus, result=" + (status != null ? XmlHelper.ToXml(status, false) : "none"));
				}
                return status;
			}
			catch (Exception e)
			{
				_log.Error(e.Message, e);
				throw;
			}
        }

        /// <summary>
        /// Runs one transaction synchronously and returns its counts and outcome. Exceptions
        /// propagate to the caller only after the finally block has removed any cache entry this
        /// call added.
        /// </summary>
        private CopyMoveResult DoCopyMove(OperationType op, CopyMoveTransaction transaction)
        {
            CopyMoveResult result = new CopyMoveResult();
            bool registered = false;
            try
            {
                // generate transaction Id, if it doesn't exist
                if (!String.IsNullOrEmpty(transaction.Id))
                {
                    // A caller-supplied id lets the client poll GetStatus with it while this call
                    // runs. Without one, a new hyphenated GUID in D format is generated, and the
                    // client learns it only from the result.
                    result.TransactionId = transaction.Id;
                }
                else
                {
                    result.TransactionId = Guid.NewGuid().ToString("D");
                }
                if ( _log.IsDebugEnabled )
                {
                    _log.Debug("TransactionId: " + result.TransactionId);
                }

                // get user and web contexts
                string userLoginName = null;
                // The login name comes from the SharePoint user, or else from the current Windows
                // identity. If there is no SharePoint context, no web, or no name from either
                // source, a CopyMoveException is thrown.
                SPContext webContext = SPContext.Current;
                if (webContext != null)
                {
                    _log.Debug("Detecting user context");
                    SPWeb contextWeb = webContext.Web;
                    if (contextWeb == null)
                    {
                        throw (new CopyMoveException("Missing SharePoint Web context - SPContext.Current.Web is null!"));
                    }

                    if ( _log.IsDebugEnabled )
                    {
                        _log.Debug("Context Web: " + contextWeb.Url);
                    }

                    SPUser contextUser = contextWeb.CurrentUser;
                    if (contextUser != null)
                    {
                        userLoginName = contextUser.LoginName;
                    }
                    else
                    {
                        WindowsIdentity winIdentity = WindowsIdentity.GetCurrent();
                        if (winIdentity != null)
                        {
                            userLoginName = winIdentity.Name;
                        }
                    }

                    if (userLoginName == null)
                    {
                        throw (new CopyMoveException("Missing user context - SPContext.Current.Web.CurrentUser and WindowsIdentity.GetCurrent().Name are null!"));
                    }

                    if ( _log.IsDebugEnabled )
                    {
                        _log.Debug("Context User: {0}", userLoginName);
                    }
                }
                else
                {
                    string message = "Missing SharePoint context - SPContext.Current is null!";
                    _log.Error(message);
                    throw (new CopyMoveException(message));
                }

                _log.Debug("Creating ItemProcessor");
                // The culture comes from the web's language LCID (for example, 1033 gives en-US)
                // and is passed to the background operation.
                System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo(
                    (int)webContext.Web.Language);

                ItemProcessor ip = new ItemProcessor(op, transaction);
                ProcessCopyMove bgOp = new ProcessCopyMove(
                    result.TransactionId, 
                    webContext,
                    userLoginName,
                    ci,
                    ip);

                // make sure no other transaction has this id, and put this
                // transaction in the lookup cache.
                Monitor.Enter(CopyMoveService.syncLock);
                try
                {
                    // The check and the insert happen under one lock, so two requests with the
                    // same id cannot both register. A duplicate throws before Put, which leaves
                    // registered false.
                    if (BRIRERELApplication.Cache.Contains(result.TransactionId))
                    {
                        throw (new CopyMoveException(
                            String.Format("Another transaction with the id {0} already exists.",
                        result.TransactionId)));
                    }
                    BRIRERELApplication.Cache.Put(result.TransactionId, bgOp);
                    registered = true;
                }
                finally
                {
                    Monitor.Exit(CopyMoveService.syncLock);
                }


                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                _log.Debug("Starting ItemProcessor in background thread");
                // Join blocks until Execute returns, so the call stays synchronous and the
                // counters read below are final.
                Thread thread = new Thread(new ThreadStart(bgOp.Execute));
                thread.Start();
                thread.Join();

                stopWatch.Stop();

                // The cast to int holds elapsed milliseconds only up to int.MaxValue, about 24.8
                // days.
                result.ExecutionTime = (int)stopWatch.ElapsedMilliseconds;
                result.ItemCount = bgOp.ItemProcessor.ProcessedItemCount;
                result.FolderCount = bgOp.ItemProcessor.ProcessedFolderCount;
                result.ByteCount = bgOp.ItemProcessor.ProcessedByteCount;

                // Errors take priority: when there are both errors and warnings, only the errors
                // are returned and Warnings stays unset.
                if (bgOp.ItemProcessor.HasErrors)
                {
                    result.ErrorCode = CopyMoveErrorCode.Errors;
                    result.Errors = bgOp.ItemProcessor.ErrorList.ToArray();
                }
                else if (bgOp.ItemProcessor.HasWarnings)
                {
                    result.ErrorCode = CopyMoveErrorCode.Warnings;
                    result.Warnings = bgOp.ItemProcessor.WarningList.ToArray();
                }
                else
                {
                    result.ErrorCode = CopyMoveErrorCode.Success;
                }
            }
            finally
            {
                // This block runs on success and on failure alike. TransactionId is null only when
                // an exception came before it was set, for example because the transaction itself
                // was null.
                Monitor.Enter(CopyMoveService.syncLock);
                try
                {
                    // Only the entry this call put into the cache is removed, so a duplicate-id
                    // failure leaves the other transaction's entry in place.
                    if (registered && result.TransactionId != null && BRIRERELApplication.Cache.Contains(result.TransactionId))
                    {
                        BRIRERELApplication.Cache.Remove(result.TransactionId);
                    }
                }
                finally
                {
                    Monitor.Exit(CopyMoveService.syncLock);
                }
            }
            return result;
        }

        /// <summary>
        /// The status is a set of flags, so the check passes when the Valid bit is among them.
        /// After that, an edition that is null or equals FREE in any letter case (for example
        /// "free") is rejected with a LicenseException.
        /// </summary>
        private void VerifyLicense()
        {
            string errorMessage;
            LicenseKeyStatus licenseResult = CopyMoveApplication.GetLicenseKeyStatus(out errorMessage);
            if ((licenseResult & LicenseKeyStatus.Valid) == 0)
            {
                throw (new LicenseException(errorMessage));
            }

            if (((ApplicationLicense)BRIRERELApplication.License).Edition == null
                || ((ApplicationLicense)BRIRERELApplication.License).Edition.Equals( "FREE", StringComparison.OrdinalIgnoreCase ))
            {
                throw (new LicenseException(
                    "CopyMove Web Service API is not available in the free version! Please contact sales@aldatec.example to request a trial version or to purchase a license."));
            }
        }
	}
}
