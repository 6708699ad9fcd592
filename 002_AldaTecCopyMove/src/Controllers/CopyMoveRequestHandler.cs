using System;
using System.IO;
using System.ServiceModel.Web;
using System.Text;
using System.Xml;
using Microsoft.SharePoint;
using AldaTec.CopyMove.WebControls;

namespace AldaTec.CopyMove.Controllers
{
	/// <summary>
	/// Handles one request of the <see cref="CopyMoveController"/>: the destination tree, search and
	/// user links are served by the <see cref="CopyMoveServiceWorker"/>; the ribbon menus list the
	/// CopyMove commands the current user may use.
	/// </summary>
	internal class CopyMoveRequestHandler
	{
		private readonly CopyMoveServiceWorker _worker = new CopyMoveServiceWorker();

		internal Stream GetLabels()
		{
			return _worker.GetTranslations();
		}

		internal Stream GetTreeNode(string id, string sort)
		{
			return _worker.GetChildren(id, sort);
		}

		internal Stream AddTreeFolder(string url, string name)
		{
			return _worker.AddFolder(url, name);
		}

		internal Stream AddTreeDocumentSet(string url, string name)
		{
			return _worker.AddDocumentSet(url, name);
		}

		internal Stream AddUserSite(string url)
		{
			return _worker.PutLink(url);
		}

		internal Stream RemoveUserLink(string id)
		{
			return _worker.DeleteUserSite(id);
		}

		internal Stream SearchDestinations(string query, string sort)
		{
			return _worker.QueryDestination(query, sort);
		}

		/// <summary>
		/// Renders the commands of the specified list.
		/// </summary>
		internal Stream GetRibbonListMenu(string listId)
		{
			var list = SPContext.Current.Web.Lists.GetList(new Guid(listId), true);
			return WriteMenu("List", list.ID.ToString(), GetOperations(list, list.EffectiveBasePermissions));
		}

		/// <summary>
		/// Renders the commands of the items of the specified list.
		/// </summary>
		internal Stream GetRibbonItemMenu(string listId)
		{
			var list = SPContext.Current.Web.Lists.GetList(new Guid(listId), true);
			return WriteMenu("Item", list.ID.ToString(), GetOperations(list, list.EffectiveBasePermissions));
		}

		/// <summary>
		/// Renders the commands of the specified content type in the current web.
		/// </summary>
		internal Stream GetRibbonTabMenu(string contentTypeId)
		{
			var web = SPContext.Current.Web;
			var contentType = web.AvailableContentTypes[new SPContentTypeId(contentTypeId)];
			if (contentType == null)
			{
				throw new CopyMoveException(string.Format("Content type '{0}' not found", contentTypeId));
			}
			return WriteMenu("ContentType", contentType.Id.ToString(), GetOperations(SPContext.Current.List, web.EffectiveBasePermissions));
		}

		/// <summary>
		/// The operations enabled in the settings and for the list, that the permissions allow: Copy
		/// and Move for everyone, Export with OpenItems, Import with AddListItems, and with permission
		/// levels on, each only with its own permission bit.
		/// </summary>
		private static CopyMoveOperation GetOperations(SPList list, SPBasePermissions permissions)
		{
			var settings = CopyMoveApplication.Settings;
			var operations = CopyMoveOperation.None;
			if (settings.CopyActionEnabled)
			{
				operations |= CopyMoveOperation.Copy;
			}
			if (settings.MoveActionEnabled)
			{
				operations |= CopyMoveOperation.Move;
			}
			if (settings.ExportActionEnabled && (permissions & SPBasePermissions.OpenItems) == SPBasePermissions.OpenItems)
			{
				operations |= CopyMoveOperation.Export;
			}
			if (settings.ImportActionEnabled && (permissions & SPBasePermissions.AddListItems) == SPBasePermissions.AddListItems)
			{
				operations |= CopyMoveOperation.Import;
			}
			if (settings.UsePermissionLevels)
			{
				CopyMoveOperation[] levels = { CopyMoveOperation.Copy, CopyMoveOperation.Move, CopyMoveOperation.Export, CopyMoveOperation.Import };
				for (int i = 0; i < levels.Length; i++)
				{
					if ((permissions & (SPBasePermissions)(0x0100000000000000L << i)) == SPBasePermissions.EmptyMask)
					{
						operations &= ~levels[i];
					}
				}
			}
			return ActionItem.RestrictToList(list, operations);
		}

		private static Stream WriteMenu(string location, string id, CopyMoveOperation operations)
		{
			var stream = new MemoryStream();
			using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false }))
			{
				writer.WriteStartElement("Menu");
				writer.WriteAttributeString("Location", location);
				writer.WriteAttributeString("Id", id);
				foreach (CopyMoveOperation operation in new[] { CopyMoveOperation.Copy, CopyMoveOperation.Move, CopyMoveOperation.Export, CopyMoveOperation.Import })
				{
					if ((operations & operation) == operation)
					{
						writer.WriteStartElement("Command");
						writer.WriteAttributeString("Id", operation.ToString());
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
			}
			if (WebOperationContext.Current != null)
			{
				WebOperationContext.Current.OutgoingResponse.ContentType = "text/xml; charset=utf-8";
			}
			stream.Position = 0;
			return stream;
		}
	}
}
