/*
 * Exposes the copy-and-move operations as a WCF service. Each operation builds a new
 * CopyMoveRequestHandler, passes its string arguments through unchanged and returns the handler's
 * Stream. No state is kept between calls, because every request gets its own handler.
 */
using Microsoft.SharePoint.Client.Services;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.IO;

namespace AldaTec.CopyMove.Controllers
{
	/// <summary>
	/// Required compatibility mode runs the service inside the ASP.NET pipeline, so the HTTP
	/// context is available, and exception details are kept out of faults sent back to callers.
	/// </summary>
	[AspNetCompatibilityRequirementsAttribute(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
	[BasicHttpBindingServiceMetadataExchangeEndpointAttribute]
	[ServiceBehavior(IncludeExceptionDetailInFaults = false, Namespace = "http://www.aldatec.com/copymove")]
	[SetCurrentUICultureFromRequest]
	public class CopyMoveController : ICopyMoveController
	{
		public Stream GetLabels()
		{
			return new CopyMoveRequestHandler().GetLabels();
		}
		public Stream RibbonListMenu(string listId)
		{
			return new CopyMoveRequestHandler().GetRibbonListMenu(listId);
		}
		public Stream RibbonItemMenu(string listId)
		{
			return new CopyMoveRequestHandler().GetRibbonItemMenu(listId);
		}
		public Stream RibbonTabMenu(string contentTypeId)
		{
			return new CopyMoveRequestHandler().GetRibbonTabMenu(contentTypeId);
		}
		public Stream GetTreeNode(string id, string sort)
		{
			return new CopyMoveRequestHandler().GetTreeNode(id, sort);
		}
		public Stream AddTreeFolder(string url, string name)
		{
			return new CopyMoveRequestHandler().AddTreeFolder(url, name);
		}
		public Stream AddTreeDocumentSet(string url, string name)
		{
			return new CopyMoveRequestHandler().AddTreeDocumentSet(url, name);
		}
		public Stream AddUserSite(string url)
		{
			return new CopyMoveRequestHandler().AddUserSite(url);
		}
		public Stream RemoveUserLink(string id)
		{
			return new CopyMoveRequestHandler().RemoveUserLink(id);
		}
		public Stream SearchDestinations(string query, string sort)
		{
			return new CopyMoveRequestHandler().SearchDestinations(query, sort);
		}
	}
}
