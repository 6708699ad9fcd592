using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace AldaTec.CopyMove.Controllers
{
    /// <summary>
    /// Provides the WCF service contract for the JSON/XML user interface service of CopyMove.
    /// </summary>
    [ServiceContract(Namespace = "http://www.aldatec.com/copymove")]
    public interface ICopyMoveController
    {
        /// <summary>
        /// Returns a stream formatted as a JavaScript object that contains all CopyMove localized variables.
        /// </summary>
        /// <returns>Stream formatted as a JavaScript object that contains all localized variables.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetLabels", ResponseFormat = WebMessageFormat.Json)]
        Stream GetLabels();

        /// <summary>
        /// Returns a stream with the rendered XML for the commands of the specified list.
        /// </summary>
        /// <param name="listId">Identifier of the current list.</param>
        /// <returns>Stream of the rendered list menu items.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "RibbonListMenu?list={listId}", ResponseFormat = WebMessageFormat.Xml)]
        Stream RibbonListMenu(string listId);

        /// <summary>
        /// Returns a stream with the rendered XML for the commands of the specified list item.
        /// </summary>
        /// <param name="listId">Identifier of the current list.</param>
        /// <returns>Stream of the rendered list item menu items.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "RibbonItemMenu?list={listId}", ResponseFormat = WebMessageFormat.Xml)]
        Stream RibbonItemMenu(string listId);

        /// <summary>
        /// Returns a stream with the rendered XML for the commands of the specified content type.
        /// </summary>
        /// <param name="contentTypeId">Identifier of the current content type.</param>
        /// <returns>Stream of the rendered custom menu items.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "RibbonTabMenu?ctid={contentTypeId}", ResponseFormat = WebMessageFormat.Xml)]
        Stream RibbonTabMenu(string contentTypeId);

        /// <summary>
        /// Returns a stream formatted as a JavaScript object that represents a list of tree nodes for the specified node.
        /// </summary>
        /// <param name="id">Identifier of the tree node.</param>
        /// <param name="sort">Sort criteria for the list items.</param>
        /// <returns>Stream of the tree nodes.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "GetTreeNode/{id}?sort={sort}", ResponseFormat = WebMessageFormat.Json)]
        Stream GetTreeNode(string id, string sort);

        /// <summary>
        /// Adds a new folder within the specified folder URL.
        /// </summary>
        /// <param name="url">Folder URL within which to add the new folder.</param>
        /// <param name="name">Folder Name of the new folder.</param>
        /// <returns>Stream representing the new tree node.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "AddTreeFolder")]
        Stream AddTreeFolder(string url, string name);

        /// <summary>
        /// Adds a new document set within the specified folder URL.
        /// </summary>
        /// <param name="url">Folder URL within which to add the new document set.</param>
        /// <param name="name">Name of the new document set.</param>
        /// <returns>Stream representing the new tree node.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "AddTreeDocumentSet")]
        Stream AddTreeDocumentSet(string url, string name);

        /// <summary>
        /// Adds the specified site to the tree view.
        /// </summary>
        /// <param name="url">URL of the site.</param>
        /// <returns>Stream representing the user link node.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "AddUserSite")]
        Stream AddUserSite(string url);

        /// <summary>
        /// Removes the specified user link node from the tree view.
        /// </summary>
        /// <param name="id">ID of the user link node to remove.</param>
        /// <returns>Stream representing the result.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, UriTemplate = "RemoveUserLink/{id}")]
        Stream RemoveUserLink(string id);

        /// <summary>
        /// Returns a stream that represents the destinations matching the specified query.
        /// </summary>
        /// <param name="query">Search query for the list of matching destinations.</param>
        /// <param name="sort">Sort criteria for the list items.</param>
        /// <returns>Stream of the matching destinations.</returns>
        [OperationContract]
        [WebGet(UriTemplate = "SearchDestinations?query={query}&sort={sort}", ResponseFormat = WebMessageFormat.Json)]
        Stream SearchDestinations(string query, string sort);
    }
}
