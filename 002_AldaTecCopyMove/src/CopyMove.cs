/*
 * Provides the serialization base for the copy/move data contracts, the exception types the
 * copy/move code raises, and a helper that resolves the acting user name. CopyMoveElement gives
 * derived contracts XML round-tripping through XmlSerializer and XmlHelper, and JSON
 * round-tripping through DataContractJsonSerializer over UTF-8. The exceptions carry either an
 * integer error code or a transaction id, and the transaction messages are built before the base
 * constructor runs. CopyMoveContext.GetCurrentUser takes the user from the SharePoint request
 * context when there is one, falls back to a workflow initiator named by a request header, and
 * uses the Windows identity when there is no SharePoint context. It throws CopyMoveException when
 * the chosen source yields nothing.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Security.Principal;
using System.ServiceModel.Web;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WorkflowServices;
using AldaTec.Common;
using AldaTec.Platform;
using AldaTec.Xml;
using AldaTec.Diagnostics;
namespace AldaTec.CopyMove
{
    [Serializable]
    [DataContract(Namespace = "http://www.aldatec.com/copymove")]
    public abstract class CopyMoveElement
    {
        protected CopyMoveElement() { }

        /// <summary>
        /// Reads the object with an XmlSerializer for T, and T need not derive from this class. The
        /// reader prohibits DTD processing and has no resolver, so a document carrying a DOCTYPE
        /// fails with an exception instead of expanding entities, and no external resource is
        /// fetched.
        /// </summary>
        public static T FromXml<T>(string xml)
        {
            var serializer = new XmlSerializer(typeof(T));

            using (var reader = new XmlTextReader(new StringReader(xml)))
            {
                reader.DtdProcessing = DtdProcessing.Prohibit;
                reader.XmlResolver = null;
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Produces unformatted XML by delegating to the ToXml(bool) overload.
        /// </summary>
        public string ToXml()
        {
            return ToXml(false);
        }

        /// <summary>
        /// Deserializes any data contract type from its JSON form.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            // T is the root contract type, so the JSON must match T's data members. The string is
            // encoded as UTF-8 bytes before reading.
            var serializer = new DataContractJsonSerializer(typeof(T));

            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)serializer.ReadObject(stream);
            }
        }

        /// <summary>
        /// Serializes the contract as JSON, the form the configuration property bags store.
        /// </summary>
        public string ToJson()
        {
            // Using the runtime type rather than CopyMoveElement puts the derived contract's data
            // members in the output. The bytes are decoded as UTF-8, which matches FromJson.
            var serializer = new DataContractJsonSerializer(this.GetType());

            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, this);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public string ToXml(bool formatted)
        {
            return XmlHelper.ToXml(this, formatted);
        }
    }

    /// <summary>
    /// ErrorCode is -1 unless one of the constructors that take an error code is used.
    /// </summary>
    public class CopyMoveException : BRIRERELException
    {
        private readonly int errorCode;

        #region Constructors

        public CopyMoveException() { errorCode = -1; }
        public CopyMoveException(string message) : base(message) { errorCode = -1; }
        public CopyMoveException(string message, Exception inner) : base(message, inner) { errorCode = -1; }
        public CopyMoveException(int errorCode, string message) : base(message) { this.errorCode = errorCode; }
        public CopyMoveException(int errorCode, string message, Exception inner) : base(message, inner) { this.errorCode = errorCode; }

        #endregion

        #region Public methods

        public int ErrorCode
        {
            get { return errorCode; }
        }

        #endregion
    }

    public class CopyMoveAbortException : CopyMoveException
    {
        #region Constructors

        /// <summary>
        /// The parameterless and message-only constructors chain to base constructors that set
        /// ErrorCode to -1.
        /// </summary>
        public CopyMoveAbortException() { }
        public CopyMoveAbortException(string message) : base(message) { }
        public CopyMoveAbortException(int errorCode, string message) : base(errorCode, message) { }

        #endregion
    }

    public class CopyMoveConfigurationException : CopyMoveException
    {
        #region Constructors

        public CopyMoveConfigurationException() { }
        public CopyMoveConfigurationException(string message) : base(message) { }
        public CopyMoveConfigurationException(string message, Exception inner) : base(message, inner) { }

        #endregion
    }

    public class CopyMoveTransactionException : CopyMoveException
    {
        #region Fields

        private readonly string transactionId;

        #endregion

        #region Constructors

        /// <summary>
        /// The message and inner exception are optional, so a transaction id alone is enough.
        /// TransactionId keeps the id for callers even when the message does not mention it.
        /// </summary>
        public CopyMoveTransactionException(string transactionId, string message = null, Exception inner = null)
            : base(message, inner)
        {
            this.transactionId = transactionId;
        }

        #endregion

        #region Public methods

        public string TransactionId
        {
            get { return transactionId; }
        }

        #endregion
    }

    public class CopyMovePendingTransactionException : CopyMoveTransactionException
    {
        /// <summary>
        /// The message comes from a static helper because it has to exist before the base
        /// constructor call.
        /// </summary>
        public CopyMovePendingTransactionException(string transactionId)
            : base(transactionId, FormatMessage(transactionId))
        {
        }

        private static string FormatMessage(string transactionId)
        {
            return string.Format("Cannot start the transaction as another transaction with the id '{0}' is pending.", transactionId);
        }
    }

    public class CopyMoveInvalidTransactionException : CopyMoveTransactionException
    {
        public CopyMoveInvalidTransactionException(string transactionId)
            : base(transactionId, FormatMessage(transactionId))
        {
        }

        private static string FormatMessage(string transactionId)
        {
            return string.Format("Invalid transaction id '{0}'", transactionId);
        }
    }
}

namespace AldaTec.CopyMove.Internal
{
    internal static class CopyMoveContext
    {
        #region Fields

        private static readonly ILog Log = LogManager.GetLogger();

        #endregion

        #region Internal methods

        /// <summary>
        /// With SPContext present, a non-null CurrentUser wins. A null CurrentUser during a web
        /// operation call tries the workflow initiator and otherwise uses SHAREPOINT\SYSTEM. A null
        /// CurrentUser outside such a call throws. Without SPContext, the Windows identity name is
        /// used, or an exception is thrown if it is missing or empty.
        /// </summary>
        internal static string GetCurrentUser()
        {
            Log.Debug("Detecting current user");

            string user = null;

            SPContext context = SPContext.Current;
            if (context != null)
            {
                SPWeb w = context.Web;
                if (w == null)
                {
                    throw new CopyMoveException("Invalid SharePoint Web context - SPContext.Current.Web is null!");
                }

                SPUser u = w.CurrentUser;
                // Example: a request with a web context but no CurrentUser, and a
                // WebOperationContext whose WFInstanceID header is missing, gets null from
                // GetWorkflowInitiator and ends up as SHAREPOINT\SYSTEM.
                if (u == null && WebOperationContext.Current != null)
                {
                    user = GetWorkflowInitiator(context.Site, WebOperationContext.Current);
                    if (user != null)
                    {
                        Log.Debug("Detected workflow user '{0}'", user);
                    }
                    else
                    {
                        user = @"SHAREPOINT\SYSTEM";
                        Log.Debug("No workflow user - using '{0}'", user);
                    }
                }
                else
                {
                    // This branch is also reached when CurrentUser is null but there is no
                    // WebOperationContext, which is why null is checked again here.
                    if (u == null)
                    {
                        throw new CopyMoveException("Invalid SharePoint user context - SPContext.Current.Web.CurrentUser is null!");
                    }

                    user = u.LoginName;
                    Log.Debug("Detected SharePoint user '{0}'", user);
                }
            }
            else
            {
                WindowsIdentity i = WindowsIdentity.GetCurrent();
                if (i == null || string.IsNullOrEmpty(i.Name))
                {
                    throw new CopyMoveException("Invalid Windows user context - WindowsIdentity.GetCurrent().Name is null!");
                }

                user = i.Name;
                Log.Debug("Detected Windows user '{0}'", user);
            }

            return user;
        }

        /// <summary>
        /// Looks up a fixed feature id among the site's activated features. An ArgumentException
        /// from the lookup is reported as not activated instead of being propagated.
        /// </summary>
        internal static bool IsFeatureActivated(SPSite site)
        {
            try
            {
                return site.Features[new Guid("77c97729-3609-47ef-b3ad-959bc9e29167")] != null;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        #endregion

        #region Private methods

        private static string GetWorkflowInitiator(SPSite site, WebOperationContext operationContext)
        {
            string user = null;

            // The workflow instance id comes from the WFInstanceID request header. A missing or
            // non-GUID value skips the lookup, and the method returns null.
            string id = operationContext.IncomingRequest.Headers["WFInstanceID"];
            Guid guid;
            if (!string.IsNullOrEmpty(id) && Guid.TryParse(id, out guid))
            {
                Log.Debug("Workflow instance: {0}", guid);

                BRIRERELHelper.RunAsProcessAccount(
                    delegate
                    {
                        // Inside the delegate, a new SPSite is opened from the site's ID and
                        // disposed by the using block, instead of reusing the caller's site
                        // object.
                        using (SPSite elevatedSite = new SPSite(site.ID))
                        {
                            WorkflowServicesManager m = new WorkflowServicesManager(elevatedSite.RootWeb);
                            // This path gives no name when the workflow service is not connected,
                            // when the instance is not found, or when the instance lacks the
                            // InitiatorUserId property. If user is still null afterwards, the
                            // caller uses the system account.
                            if (m.IsConnected)
                            {
                                WorkflowInstance i = m.GetWorkflowInstanceService().GetInstance(guid);
                                if (i != null)
                                {
                                    if (!i.Properties.TryGetValue("Microsoft.SharePoint.ActivationProperties.InitiatorUserId", out user))
                                    {
                                        Log.Debug("InitiatorUserId property not found!");
                                    }
                                }
                            }
                        }
                    });
            }

            return user;
        }

        #endregion
    }
}
