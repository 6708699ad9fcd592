/*
 * Turns a SharePoint list's folders, files and items into rows that an ASP.NET data-bound control
 * can display. The outer control is given the list, view, folder, CAML query, paging position and
 * a semicolon-delimited string of selected keys when it is built. Its one nested view, created on
 * the first GetView call, reads those values back through the getters. SelectRows builds a
 * DataTable of seven fixed string columns from the Column enum plus one column per view field,
 * fills a row for each returned item, and returns a DataView sorted by the caller's sort
 * expression. Insert, update and delete throw, and paging is reported as unsupported.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace ListViewBinding
{
	internal partial class SharePointListDataSource : DataSourceControl
	{
		/// <summary>
		/// Created on the first GetView call and then returned for every later call, whatever view
		/// name is passed.
		/// </summary>
		private SharePointListView dataSourceView;
		
		private readonly SPList list;
		
		private readonly SPView listView;
		
		private readonly SPFolder folder;
		
		private readonly string query;
		
		private readonly string pagingPosition;
		
		/// <summary>
		/// Keys separated by ';'. IsSelected looks for ";key;", so the first and last keys only
		/// match if the string also starts and ends with ';'.
		/// </summary>
		private readonly string selectedKeys;
		
		internal SharePointListDataSource(SPList list, SPView listView, SPFolder folder, string query, string pagingPosition, string selectedKeys)
		{
			this.list = list;
			this.listView = listView;
			this.folder = folder;
			this.query = query;
			this.pagingPosition = pagingPosition;
			this.selectedKeys = selectedKeys;
		}
		
		internal SPList GetList()
		{
			return list;
		}

		internal SPView GetView2()
		{
			return listView;
		}
		
		internal SPFolder GetFolder()
		{
			return folder;
		}
		
		internal string GetQuery()
		{
			return query;
		}
		
		internal string GetPagingPosition()
		{
			return pagingPosition;
		}
		
		/// <summary>
		/// Matches by substring search on ";key;". With selectedKeys ";5;abc;", key "5" matches and
		/// "ab" does not. A null selectedKeys always gives false.
		/// </summary>
		internal bool IsSelected(string key)
		{
			string o = ";" + key + ";";
			return selectedKeys != null && !(selectedKeys.IndexOf(o) < 0);
		}

		/// <summary>
		/// Returns the first usable key: a positive integer ID or a Guid, otherwise null. With
		/// ";0;x;12;", both "0" and "x" leave id at 0 and are skipped, so the result is 12.
		/// </summary>
		internal object ParseRowKey()
		{
			if (selectedKeys == null)
			{
				return null;
			}
			string[] parts = selectedKeys.Split(';');
			for (int i = 0; i < parts.Length; i++)
			{
				string part = parts[i];
				if (part.Length == 0)
				{
					continue;
				}
				int id = 0;
				// Parts shorter than 32 characters are only tried as integer IDs. A Guid written
				// without separators is already 32 characters.
				if (part.Length < 32)
				{
					int.TryParse(part, out id);
					if (id > 0)
					{
						return id;
					}
					continue;
				}
				// A part of 32 or more characters that is not a valid Guid is skipped, and
				// scanning continues with the next part.
				try
				{
					return new Guid(part);
				}
				catch (FormatException)
				{
				}
			}
			return null;
		}

		protected override DataSourceView GetView(string viewName)
		{
			if (dataSourceView == null)
			{
				dataSourceView = new SharePointListView(this, viewName);
			}
			return dataSourceView;
		}

		protected override ICollection GetViewNames()
		{
			IList list = new StringCollection();
			list.Add(SharePointListView.DefaultViewName);
			return list;
		}

		private partial class SharePointListView : DataSourceView
		{
			/// <summary>
			/// The member order fixes the indexes that SelectRows writes through dataRow[0] to
			/// dataRow[6]. CreateTable names the first columns from this enum, and the member count
			/// marks where the view-field columns begin.
			/// </summary>
			private enum Column
			{
				ID,
				SubmitValue,
				Selected,
				IconUrl,
				IconOverlayUrl,
				Name,
				Modified
			}

			internal static string DefaultViewName;
			
			private SharePointListDataSource owner;

			static SharePointListView()
			{
				DefaultViewName = "DefaultView";
			}

			internal SharePointListView(SharePointListDataSource owner, string viewName)
				: base(owner, viewName)
			{
				this.owner = owner;
			}

			public override bool CanInsert
			{
				get
				{
					return false;
				}
			}

			public override bool CanDelete
			{
				get
				{
					return false;
				}
			}

			public override bool CanUpdate
			{
				get
				{
					return false;
				}
			}

			public override bool CanSort
			{
				get
				{
					return true;
				}
			}

			public override bool CanPage
			{
				get
				{
					return false;
				}
			}

			protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
			{
				return SelectRows(arguments);
			}

			protected override int ExecuteInsert(IDictionary values)
			{
				throw new NotSupportedException();
			}

			protected override int ExecuteUpdate(IDictionary keys, IDictionary values, IDictionary oldValues)
			{
				throw new NotSupportedException();
			}

			protected override int ExecuteDelete(IDictionary keys, IDictionary oldValues)
			{
				throw new NotSupportedException();
			}

			private IEnumerable SelectRows(DataSourceSelectArguments arguments)
			{
				// When the list or view is null there are no field columns, so the table holds
				// only the seven fixed columns.
				SPField[] fields = GetViewFields(owner.list, owner.listView);
				DataTable table = CreateTable(fields);
				SPQuery sPQuery = new SPQuery();
				if (owner.GetQuery() != null)
				{
					sPQuery.Query = owner.GetQuery();
				}
				if (owner.GetFolder() != null)
				{
					sPQuery.Folder = owner.GetFolder();
				}
				else
				{
					sPQuery.Folder = owner.GetList().RootFolder;
				}
				if (owner.GetView2() != null)
				{
					sPQuery.RowLimit = owner.GetView2().RowLimit;
				}
				else
				{
					// Without a view, at most 200 rows are requested.
					sPQuery.RowLimit = 200u;
				}
				SPListItemCollection sPListItemCollection = GetItems(sPQuery);
				// Seven, one per Column member. View-field columns start at this index.
				int firstViewFieldColumn = Enum.GetValues(typeof(Column)).Length;
				string titleFieldName = null;
				IEnumerator enumerator = sPListItemCollection.GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						SPListItem sPListItem = (SPListItem)enumerator.Current;
						DataRow dataRow = table.NewRow();
						if (sPListItem.FileSystemObjectType == SPFileSystemObjectType.Folder)
						{
							SPFolder sPFolder = sPListItem.Folder;
							// Folders without this property get no row at all.
							if (sPFolder.Properties["vti_listservertemplate"] == null)
							{
								continue;
							}
							string text = sPFolder.UniqueId.ToString();
							string folderName = sPFolder.Name;
							dataRow[0] = text;
							// The value reads "Folder_<guid>_<name>" with commas turned into
							// spaces. For example, the name "a,b" gives "Folder_<guid>_a b", so
							// the value holds no commas.
							dataRow[1] = "Folder_" + text + "_" + folderName.Replace(',', ' ');
							dataRow[2] = owner.IsSelected(text);
							dataRow[3] = "/_layouts/images/folder.gif";
							dataRow[4] = "/_layouts/images/blank.gif";
							dataRow[5] = folderName;
							dataRow[6] = FormatDate(sPFolder.Properties["vti_timecreated"]);
						}
						else
						{
							string itemUniqueId = sPListItem.UniqueId.ToString();
							dataRow[0] = itemUniqueId;
							// A non-folder item counts as selected when either its unique Id or
							// its numeric list ID appears among the selected keys.
							dataRow[2] = owner.IsSelected(itemUniqueId) || owner.IsSelected(sPListItem.ID.ToString());
							SPFile file = sPListItem.File;
							string text;
							if (file != null)
							{
								text = file.Name;
								dataRow[5] = text;
								dataRow[3] = "/_layouts/images/" + SPUtility.MapToIcon(SPContext.Current.Web, sPListItem.File.Url, "");
								if (file.CheckOutStatus != SPFile.SPCheckOutStatus.None)
								{
									dataRow[4] = "/_layouts/images/checkoutoverlay.gif";
								}
								else
								{
									dataRow[4] = "/_layouts/images/blank.gif";
								}
								dataRow[1] = "File_" + itemUniqueId + "_" + text.Replace(',', ' ');
							}
							else
							{
								// The title field is looked up once per select and reused for
								// every later item that has no file.
								if (titleFieldName == null)
								{
									titleFieldName = GetTitleFieldName();
								}
								object obj = sPListItem[titleFieldName];
								text = ((obj != null) ? obj.ToString() : "No Title");
								dataRow[5] = text;
								dataRow[3] = "/_layouts/images/" + GetListIcon();
								dataRow[4] = "/_layouts/images/blank.gif";
								dataRow[1] = "Item_" + itemUniqueId + "_" + text.Replace(',', ' ');
							}
						}
						// Any ArgumentException leaves this column empty for this item only, and
						// the loop moves on to the next column.
						for (int i = firstViewFieldColumn; i < table.Columns.Count; i++)
						{
							try
							{
								DataColumn dataColumn = table.Columns[i];
								SPField sPField = (SPField)dataColumn.ExtendedProperties["Field"];
								object fieldValue = sPListItem[sPField.Id];
								if (fieldValue == null)
								{
									continue;
								}
								string textValue;
								// Values of Invalid-type fields are turned into text. For other
								// types, only values that are already strings get stored, and the
								// rest leave the cell empty.
								if (sPField.Type == SPFieldType.Invalid)
								{
									textValue = fieldValue.ToString();
								}
								else
								{
									textValue = fieldValue as string;
								}
								if (textValue == null)
								{
									continue;
								}
								// Strips the "id;#" prefix, so "3;#Smith" becomes "Smith". Values
								// such as ";#x" (marker at 0) or "3;#" (nothing after the marker)
								// are stored unchanged.
								int markerIndex = textValue.IndexOf(";#");
								if (markerIndex > 0 && textValue.Length > markerIndex + 2)
								{
									fieldValue = textValue.Substring(markerIndex + 2);
								}
								dataRow[i] = fieldValue;
							}
							catch (ArgumentException)
							{
							}
						}
						table.Rows.Add(dataRow);
					}
				}
				finally
				{
					// Disposes the enumerator the same way a foreach loop would, even when a row
					// throws.
					IDisposable disposable = enumerator as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
				// Marks all rows as unchanged before they are exposed through the view.
				table.AcceptChanges();
				DataView dataView = new DataView(table);
				if (arguments != null && !string.IsNullOrEmpty(arguments.SortExpression))
				{
					// The expression can name a Column member or a view field's internal name.
					dataView.Sort = arguments.SortExpression;
				}
				return dataView;
			}

			/// <summary>
			/// Without a view there are no view fields to search, so the fallback returns null.
			/// </summary>
			private string GetTitleFieldName()
			{
				if (owner.GetView2() == null)
				{
					return GetFallbackFieldName();
				}
				return FindTitleFieldName();
			}

			/// <summary>
			/// First pass: "Title" or any "LinkTitle…" field wins at once, otherwise the last Text
			/// field titled "Title" (any case) is kept. If neither is found, the first visible
			/// required list field is used: an exact internal-name match in the view first, then a
			/// case-insensitive substring match. Returns null if nothing matches.
			/// </summary>
			private string FindTitleFieldName()
			{
				SPView view = owner.GetView2();
				string text = null;
				foreach (string viewField in view.ViewFields)
				{
					if (viewField == "Title" || viewField.StartsWith("LinkTitle"))
					{
						text = viewField;
						break;
					}
					SPField sPField = owner.GetList().Fields.GetFieldByInternalName(viewField);
					if (sPField.Type == SPFieldType.Text && "Title".Equals(sPField.Title, StringComparison.OrdinalIgnoreCase))
					{
						text = viewField;
					}
				}
				if (text != null)
				{
					return text;
				}
				SPField requiredField = null;
				foreach (SPField sPField in owner.GetList().Fields)
				{
					if (!sPField.Hidden && sPField.Required)
					{
						requiredField = sPField;
						break;
					}
				}
				if (requiredField == null)
				{
					return null;
				}
				foreach (string viewField in view.ViewFields)
				{
					if (viewField == requiredField.InternalName)
					{
						return viewField;
					}
				}
				foreach (string viewField in view.ViewFields)
				{
					if (viewField.IndexOf(requiredField.InternalName, StringComparison.OrdinalIgnoreCase) >= 0)
					{
						return viewField;
					}
				}
				return null;
			}

			private string GetFallbackFieldName()
			{
				return null;
			}

			/// <summary>
			/// Applies the paging position when one is set. An explicit query or a missing view
			/// queries the list directly. Otherwise the view ID goes in braced upper-case form,
			/// such as "{1A2B…}".
			/// </summary>
			private SPListItemCollection GetItems(SPQuery query)
			{
				if (!string.IsNullOrEmpty(owner.GetPagingPosition()))
				{
					query.ListItemCollectionPosition = new SPListItemCollectionPosition(owner.GetPagingPosition());
				}
				if (owner.GetView2() == null || owner.GetQuery() != null)
				{
					return owner.GetList().GetItems(query);
				}
				string viewId = owner.GetView2().ID.ToString("B").ToUpper();
				return owner.GetList().GetItems(query, viewId);
			}

			/// <summary>
			/// Picks a 16-pixel icon by list template. Tasks and GanttTasks share one icon, and all
			/// other templates get the generic list icon.
			/// </summary>
			private string GetListIcon()
			{
				SPListTemplateType sPListTemplateType = owner.GetList().BaseTemplate;
				switch (sPListTemplateType)
				{
				case SPListTemplateType.Announcements:
					return "sts_list_announcements16.gif";
				case SPListTemplateType.Contacts:
					return "sts_list_contacts16.gif";
				case SPListTemplateType.Events:
					return "sts_list_events16.gif";
				case SPListTemplateType.Links:
					return "sts_list_links16.gif";
				case SPListTemplateType.Tasks:
				case SPListTemplateType.GanttTasks:
					return "sts_list_tasks16.gif";
				default:
					return "sts_list16.gif";
				}
			}

			/// <summary>
			/// Null or non-DateTime input gives null. Otherwise the value is converted to local
			/// time and shown as the short date, a space, then the short time in the current
			/// culture.
			/// </summary>
			private string FormatDate(object value)
			{
				if (value == null)
				{
					return null;
				}
				if (!(value is DateTime))
				{
					return null;
				}
				DateTime dateTime = (DateTime)value;
				dateTime = dateTime.ToLocalTime();
				return dateTime.ToShortDateString() + " " + dateTime.ToShortTimeString();
			}

			/// <summary>
			/// Fixed columns are read-only strings. Each field column is a read-only object column
			/// that carries its SPField under "Field", which SelectRows reads back. A field whose
			/// internal name already exists as a column (a fixed column or a repeated view field)
			/// is skipped.
			/// </summary>
			private static DataTable CreateTable(SPField[] fields)
			{
				DataTable dataTable = new DataTable();
				string[] columnNames = Enum.GetNames(typeof(Column));
				for (int i = 0; i < columnNames.Length; i++)
				{
					DataColumn dataColumn = new DataColumn(columnNames[i], typeof(string));
					dataColumn.ReadOnly = true;
					dataTable.Columns.Add(dataColumn);
				}
				for (int j = 0; j < fields.Length; j++)
				{
					SPField sPField = fields[j];
					if (dataTable.Columns.Contains(sPField.InternalName))
					{
						continue;
					}
					DataColumn dataColumn2 = new DataColumn(sPField.InternalName, typeof(object));
					dataColumn2.ExtendedProperties.Add("Field", sPField);
					dataColumn2.ReadOnly = true;
					dataTable.Columns.Add(dataColumn2);
				}
				return dataTable;
			}

			/// <summary>
			/// View fields that the list cannot resolve raise ArgumentException and are left out,
			/// so the array can be shorter than the view's field list.
			/// </summary>
			private static SPField[] GetViewFields(SPList list, SPView view)
			{
				List<SPField> fields = new List<SPField>();
				if (list == null || view == null)
				{
					return fields.ToArray();
				}
				SPFieldCollection sPFieldCollection = list.Fields;
				foreach (string fieldName in view.ViewFields)
				{
					try
					{
						fields.Add(sPFieldCollection.GetFieldByInternalName(fieldName));
					}
					catch (ArgumentException)
					{
					}
				}
				return fields.ToArray();
			}
		}
	}
}
