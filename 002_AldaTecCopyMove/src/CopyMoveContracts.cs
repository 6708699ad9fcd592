using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;

namespace AldaTec.CopyMove
{
    /// <summary>
    /// Indicates the CopyMove operation to be performed.
    /// </summary>
    [Flags]
    public enum CopyMoveOperation
    {
        /// <summary>No operation.</summary>
        None = 0,
        
        /// <summary>Copies the item(s) to the destination.</summary>
        Copy = 1,
        
        /// <summary>Moves the item(s) to the destination.</summary>
        Move = 2,

        /// <summary>Exports the item(s) to the file system.</summary>
        Export = 4,

        /// <summary>Imports files from the file system to the destination.</summary>
        Import = 8,

        /// <summary>Indicates that all copy/move operations are available.</summary>
        All = Copy | Move | Export | Import
    }

    /// <summary>
    /// Indicates the CopyMove actions to be performed.
    /// </summary>
    [Flags]
    public enum CopyMoveAction
    {
        /// <summary>No action.</summary>
        None = 0,

        /// <summary>Copies the selected item(s) to the destination.</summary>
        Copy = 1,

        /// <summary>Moves the selected item(s) to the destination.</summary>
        Move = 2,

        /// <summary>Exports item(s) to the file system.</summary>
        Export = 4,

        /// <summary>Imports item(s) to the destination.</summary>
        Import = 8,

        /// <summary>Paste action.</summary>
        Paste = 16,
        
        /// <summary>Cut action.</summary>
        Cut = 32,

        /// <summary>Indicates that all copy/move actions are available.</summary>
        All =  Copy | Move | Export | Import | Paste | Cut
    }

    /// <summary>
    /// Enumeration that describes how duplicates files are handled during a copy operation.
    /// </summary>
    [XmlType(TypeName = "CopyMoveFileExistsAction")]
    [Serializable]
    public enum CopyMoveFileExistsAction
    {
        /// <summary>Uses the site setting to determine the file exists action.</summary>
        Default = 0,
        
        /// <summary>Skips the file and does not overwrite.</summary>
        Skip,
        
        /// <summary>Overwrites the existing file with the copied file.</summary>
        Overwrite,
        
        /// <summary>Renames the copied file with a unique name.</summary>
        Rename,
        
        /// <summary>Adds a new version of the existing file with the copied file.</summary>
        AddAsNewVersion
    }

    /// <summary>
    /// Options for handling copy/move option state for each request.
    /// </summary>
    public enum CopyMoveOptionState
    {
        /// <summary>Disables the copy/move option for the request.</summary>
        Disabled = 0,

        /// <summary>Enables the copy/move option for the request and indicates that the option is not selected.</summary>
        Unchecked = 1,

        /// <summary>Enables the copy/move option for the request and indicates that the option is selected.</summary>
        Checked = 2,

        /// <summary>Hides the copy/move option for the request.</summary>
        Hidden = 3
    }

    /// <summary>
    /// Options that control what data is carried across during a copy operation.
    /// </summary>
    [Flags]
    public enum OperationFlags
    {
        /// <summary>No additional options.</summary>
        None = 0,

        /// <summary>Copies/moves the system properties of the SharePoint item to the target.</summary>
        IncludeSystemProperties = 1,

        /// <summary>Copies/moves the versions of an item to the target.</summary>
        IncludeVersionHistory = 2,

        /// <summary>Copies/moves the permission assignments (role assignments) of an item to the target.</summary>
        IncludeItemPermissions = 4,

        /// <summary>Indcates that only folders are copied/moved to the target. Only used for copy/move wtih folder hierarchy.</summary>
        FolderOnlyScope = 8,

        /// <summary>Indcates that only visible items are copied/moved to the target. Only used for copy/move wtih folder hierarchy.</summary>
        ViewOnlyScope = 16
    }

    /// <summary>
    /// Qualified CopyMove operation constants used with the request flags mask.
    /// </summary>
    public static class CopyMovePermissions
    {
        /// <summary>Permission mask with all CopyMove operation permissions.</summary>
        public const SPBasePermissions All =
            CopyMovePermissions.Copy |
            CopyMovePermissions.Move |
            CopyMovePermissions.Import |
            CopyMovePermissions.Export;

        /// <summary>Indicates the right to copy documents.</summary>
        public const SPBasePermissions Copy = (SPBasePermissions)((ulong)1 << 56);

        /// <summary>Indicates the right to move documents.</summary>
        public const SPBasePermissions Move = (SPBasePermissions)((ulong)1 << 57);

        /// <summary>Indicates the right to export documents.</summary>
        public const SPBasePermissions Export = (SPBasePermissions)((ulong)1 << 58);

        /// <summary>Indicates the right to import documents.</summary>
        public const SPBasePermissions Import = (SPBasePermissions)((ulong)1 << 59);
    }

    /// <summary>
    /// Represents the method that will handle the <see cref="CopyMoveBatch.Status"/> event of a <see cref="CopyMoveBatch"/> object.
    /// </summary>
    /// <param name="sender">The object where the event handler is attached.</param>
    /// <param name="e">A <see cref="CopyMoveResult"/> that contains the event data.</param>
    public delegate void CopyMoveResultEventHandler(object sender, CopyMoveResultEventArgs e);

    /// <summary>
    /// Represents the method that will handle the <see cref="CopyMoveBatch.Status"/> event of a <see cref="CopyMoveBatch"/> object.
    /// </summary>
    /// <param name="sender">The object where the event handler is attached.</param>
    /// <param name="e">A <see cref="CopyMoveStatusEventArgs"/> that contains the event data.</param>
    public delegate void CopyMoveStatusEventHandler(object sender, CopyMoveStatusEventArgs e);

    /// <summary>
    /// Provides the WCF service contract for SharePoint Products and Technologies CopyMove.
    /// </summary>
    [ServiceContract(Namespace = "http://www.aldatec.com/copymove")]
    public interface ICopyMoveService
    {
        /// <summary>
        /// Executes a copy operation with the specified parameters.
        /// </summary>
        /// <param name="transaction">Serialized transaction information for the operation.</param>
        /// <returns>Results of the copy operation.</returns>
        [OperationContract]
        CopyMoveResult Copy(CopyMoveItemTransaction transaction);

        /// <summary>
        /// Executes a move operation with the specified parameters.
        /// </summary>
        /// <param name="transaction">Serialized transaction information for the operation.</param>
        /// <returns>Results of the move operation.</returns>
        [OperationContract]
        CopyMoveResult Move(CopyMoveItemTransaction transaction);

        /// <summary>
        /// Gets the operations status for the specified transaction ID.
        /// </summary>
        /// <param name="transactionId">Tranasction ID of the batch.</param>
        /// <returns>Status of the operations in the batch.</returns>
        [OperationContract]
        CopyMoveStatus GetStatus(string transactionId);

        /// <summary>
        /// Gets the operations results for the specified transaction ID.
        /// </summary>
        /// <param name="transactionId">Tranasction ID of the batch.</param>
        /// <returns>Results of the operations in the batch.</returns>
        [OperationContract]
        CopyMoveResult GetResult(string transactionId);

        /// <summary>
        /// Retrieves the items of the specified folder URL.
        /// </summary>
        /// <param name="folderUrl">Folder URL for which to retrieve the child items.</param>
        /// <returns>Items of the requested folder URL.</returns>
        [OperationContract]
        CopyMoveItem[] GetItems(string folderUrl);

        /// <summary>
        /// Returns the current version of SharePoint Products and Technologies CopyMove.
        /// </summary>
        /// <returns>Version of SharePoint Products and Technologies CopyMove.</returns>
        [OperationContract]
        string GetVersion();
    }

    /// <summary>
    /// Provides the WCF service contract for SharePoint Products and Technologies CopyMove to return XML.
    /// </summary>
    [ServiceContract(Namespace = "http://www.aldatec.com/copymove")]
    public interface ICopyMoveXMLService
    {
        /// <summary>
        /// Returns setting information for the current site with values in XML.
        /// </summary>
        /// <returns>Setting information for the site.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "Settings", ResponseFormat = WebMessageFormat.Xml)]
        CopyMoveSiteSettings Settings();

        /// <summary>
        /// Executes a copy operation with the specified parameters.
        /// </summary>
        /// <param name="transaction">Serialized transaction information for the operation.</param>
        /// <returns>Results of the copy operation.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, UriTemplate = "Copy")]
        CopyMoveResult Copy(CopyMoveItemTransaction transaction);

        /// <summary>
        /// Executes a move operation with the specified parameters.
        /// </summary>
        /// <param name="transaction">Serialized transaction information for the operation.</param>
        /// <returns>Results of the move operation.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST",  RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml, UriTemplate = "Move")]
        CopyMoveResult Move(CopyMoveItemTransaction transaction);

        /// <summary>
        /// Gets the operations status for the specified transaction ID.
        /// </summary>
        /// <param name="transactionId">Tranasction ID of the batch.</param>
        /// <returns>Status of the operations in the batch.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "Status/{transactionId}", ResponseFormat = WebMessageFormat.Xml)]
        CopyMoveStatus Status(string transactionId);

        /// <summary>
        /// Gets the operations results for the specified transaction ID.
        /// </summary>
        /// <param name="transactionId">Tranasction ID of the batch.</param>
        /// <returns>Results of the operations in the batch.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "Result/{transactionId}", ResponseFormat = WebMessageFormat.Xml)]
        CopyMoveResult Result(string transactionId);

        /// <summary>
        /// Returns a new item transaction that can be used to build a request.
        /// </summary>
        /// <returns>New item transaction.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "SampleItemTransaction", ResponseFormat = WebMessageFormat.Xml)]
        CopyMoveItemTransaction SampleItemTransaction();

        /// <summary>
        /// Returns the children of the specified folder URL.
        /// </summary>
        /// <param name="folderUrl">Folder URL for which to retrieve the child items.</param>
        /// <returns>Children items for the specified folder URL.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "Items/{folderUrl}", ResponseFormat = WebMessageFormat.Xml)]
        CopyMoveItem[] Items(string folderUrl);

        /// <summary>
        /// Returns the current version of SharePoint Products and Technologies CopyMove.
        /// </summary>
        /// <returns>Version of SharePoint Products and Technologies CopyMove.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "Version", ResponseFormat = WebMessageFormat.Xml)]
        string Version();
    }
    
    /// <summary>
    /// Provides the WCF service contract for SharePoint Products and Technologies CopyMove to return JSON.
    /// </summary>
    [ServiceContract(Namespace = "http://www.aldatec.com/copymove")]
    public interface ICopyMoveJSONService
    {
        /// <summary>
        /// Returns setting information for the current site with values in JSON.
        /// </summary>
        /// <returns>Setting information for the site.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "Settings", ResponseFormat = WebMessageFormat.Json)]
        CopyMoveSiteSettings Settings();

        /// <summary>
        /// Executes a copy operation with the specified parameters.
        /// </summary>
        /// <param name="transaction">Serialized transaction information for the operation.</param>
        /// <returns>Results of the copy operation.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "Copy")]
        CopyMoveResult Copy(CopyMoveItemTransaction transaction);

        /// <summary>
        /// Executes a move operation with the specified parameters.
        /// </summary>
        /// <param name="transaction">Serialized transaction information for the operation.</param>
        /// <returns>Results of the move operation.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "Move")]
        CopyMoveResult Move(CopyMoveItemTransaction transaction);

        /// <summary>
        /// Gets the operations status for the specified transaction ID.
        /// </summary>
        /// <param name="transactionId">Tranasction ID of the batch.</param>
        /// <returns>Status of the operations in the batch.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "Status/{transactionId}", ResponseFormat = WebMessageFormat.Json)]
        CopyMoveStatus Status(string transactionId);

        /// <summary>
        /// Gets the operations results for the specified transaction ID.
        /// </summary>
        /// <param name="transactionId">Tranasction ID of the batch.</param>
        /// <returns>Results of the operations in the batch.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "Result/{transactionId}", ResponseFormat = WebMessageFormat.Json)]
        CopyMoveResult Result(string transactionId);


        /// <summary>
        /// Returns a new item transaction that can be used to build a request.
        /// </summary>
        /// <returns>New item transaction.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "SampleItemTransaction", ResponseFormat = WebMessageFormat.Json)]
        CopyMoveItemTransaction SampleItemTransaction();

        /// <summary>
        /// Returns the children of the specified folder URL.
        /// </summary>
        /// <param name="folderUrl">Folder URL for which to retrieve the child items.</param>
        /// <returns>Children items for the specified folder URL.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "Items/{folderUrl}", ResponseFormat = WebMessageFormat.Json)]
        CopyMoveItem[] Items(string folderUrl);

        /// <summary>
        /// Returns the current version of SharePoint Products and Technologies CopyMove.
        /// </summary>
        /// <returns>Version of SharePoint Products and Technologies CopyMove.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "Version", ResponseFormat = WebMessageFormat.Json)]
        string Version();
    }
}
