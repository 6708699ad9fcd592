using System.Collections.Generic;
using System.Web.Script.Serialization;
using Microsoft.SharePoint;

namespace AldaTec.CopyMove
{
	/// <summary>
	/// Serializes the list and content type details the client side needs (JSON).
	/// </summary>
	internal class TranslationWorker
	{
		/// <summary>
		/// Gets the visible columns of the specified list.
		/// </summary>
		/// <param name="list">The list.</param>
		/// <returns>The columns, serialized.</returns>
		internal string GetListColumns(SPList list)
		{
			return Serialize(list.Fields);
		}

		/// <summary>
		/// Gets the details of the specified list.
		/// </summary>
		/// <param name="list">The list.</param>
		/// <returns>The details, serialized.</returns>
		internal string GetListDetails(SPList list)
		{
			var details = new Dictionary<string, object>();
			details.Add("id", list.ID.ToString());
			details.Add("title", list.Title);
			details.Add("url", list.RootFolder.ServerRelativeUrl);
			details.Add("baseType", (int)list.BaseType);
			details.Add("baseTemplate", (int)list.BaseTemplate);
			details.Add("enableFolderCreation", list.EnableFolderCreation);
			return new JavaScriptSerializer().Serialize(details);
		}

		/// <summary>
		/// Gets the visible columns of the specified content type of the current web.
		/// </summary>
		/// <param name="contentTypeId">The content type id.</param>
		/// <returns>The columns, serialized.</returns>
		internal string GetContentTypeColumns(SPContentTypeId contentTypeId)
		{
			var contentType = SPContext.Current.Web.AvailableContentTypes[contentTypeId];
			if (contentType == null)
			{
				throw new CopyMoveException(string.Format("Content type '{0}' not found", contentTypeId));
			}
			return Serialize(contentType.Fields);
		}

		private static string Serialize(SPFieldCollection fields)
		{
			var columns = new List<Dictionary<string, object>>();
			foreach (SPField field in fields)
			{
				if (!field.Hidden)
				{
					var column = new Dictionary<string, object>();
					column.Add("name", field.InternalName);
					column.Add("title", field.Title);
					column.Add("type", field.TypeAsString);
					column.Add("required", field.Required);
					column.Add("readOnly", field.ReadOnlyField);
					columns.Add(column);
				}
			}
			return new JavaScriptSerializer().Serialize(columns);
		}
	}
}
