using System.Collections.Specialized;
using Microsoft.SharePoint;
using AldaTec.Platform;

namespace AldaTec.CopyMove
{
	/// <summary>
	/// The query parameters of a destination tree request: the current site, web and list of the
	/// request (as SharePoint sets them from its URL and <c>List</c> parameter), the folder given by
	/// <c>RootFolder</c>, and the explicit <c>value</c> of the requested node.
	/// </summary>
	internal class TreeRequest
	{
		private readonly NameValueCollection _parameters;

		/// <summary>
		/// Initializes a new instance of the <see cref="TreeRequest" /> class.
		/// </summary>
		/// <param name="parameters">The query parameters of the request.</param>
		internal TreeRequest(NameValueCollection parameters)
		{
			_parameters = parameters ?? new NameValueCollection();
		}

		/// <summary>
		/// Gets the explicit value of the request, or <c>null</c>.
		/// </summary>
		internal string Value
		{
			get
			{
				return _parameters.Get("value");
			}
		}

		/// <summary>
		/// Creates the context of the request; the caller disposes it.
		/// </summary>
		/// <returns>A <see cref="BRIRERELContext"/>.</returns>
		internal BRIRERELContext GetContext()
		{
			var current = SPContext.Current;
			SPFolder folder = null;
			var rootFolder = _parameters.Get("RootFolder");
			if (!string.IsNullOrEmpty(rootFolder))
			{
				folder = current.Web.GetFolder(rootFolder);
				if (!folder.Exists)
				{
					folder = null;
				}
			}
			return new BRIRERELContext(null, null, current.Site, current.Web, current.List, folder, null);
		}
	}
}
