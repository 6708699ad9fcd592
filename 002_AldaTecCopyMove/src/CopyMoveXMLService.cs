namespace AldaTec.CopyMove
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.ServiceModel;
    using System.ServiceModel.Activation;
    using System.ServiceModel.Web;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using AldaTec.Diagnostics;

    /// <summary>
    /// The CopyMove XML Proxy service provides file and repository-level properties copy and move
    /// functionality for SharePoint portal or team site collections.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(IncludeExceptionDetailInFaults = false, Namespace = "http://www.aldatec.example/copymove")]
    [SetCurrentUICultureFromRequest]
    public class CopyMoveXMLService : ICopyMoveXMLService
    {

        /// <summary>
        /// Create a new instance of the CopyMoveXMLService class that implements the
        /// ICopyMoveXMLService interface.
        /// </summary>
        public CopyMoveXMLService()
        {
        }

        public CopyMoveSiteSettings Settings()
        {
            return new Util().Settings();
        }

        public CopyMoveResult Copy(CopyMoveItemTransaction transaction)
        {
            return new Util().Copy(transaction);
        }

        public CopyMoveResult Move(CopyMoveItemTransaction transaction)
        {
            return new Util().Move(transaction);
        }

        public CopyMoveStatus Status(string transactionId)
        {
            return new Util().GetStatus(transactionId);
        }

        public CopyMoveResult Result(string transactionId)
        {
            return new Util().GetResult(transactionId);
        }

        /// <summary>
        /// Returns an example transaction built from the current web, useful as a template for
        /// requests.
        /// </summary>
        public CopyMoveItemTransaction SampleItemTransaction()
        {
            return new Util().GetSample();
        }

        public CopyMoveItem[] Items(string folderUrl)
        {
            return new Util().GetItems(folderUrl);
        }

        public string Version()
        {
            return new Util().GetVersion();
        }
    }
}
