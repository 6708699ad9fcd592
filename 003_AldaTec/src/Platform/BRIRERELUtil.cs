/*
 * Static helpers for SharePoint code: a display-form or folder-view URL for an item, a readable
 * title for an item, XML-safe text, and time conversion using a web's regional time zone.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace AldaTec.Platform
{
	public static class BRIRERELUtil
	{
		public static string GetItemUrl(SPList list, SPListItem item)
		{
			string result;
			string baseUrl;

			// Document libraries keep their forms under a Forms subfolder. Example: item 7 in list
			// root /sites/a/Docs gives /sites/a/Docs/Forms/DispForm.aspx?ID=7. A folder item gives
			// an AllItems.aspx link instead, with its URL-encoded path as RootFolder.
			if (list.BaseType == SPBaseType.DocumentLibrary)
			{
				baseUrl = list.RootFolder.ServerRelativeUrl + "/Forms";
			}
			else
			{
				baseUrl = list.RootFolder.ServerRelativeUrl;
			}

			if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
			{
				result = baseUrl + "/AllItems.aspx?RootFolder=" + SPEncode.UrlEncode(item.Folder.ServerRelativeUrl);
			}
			else
			{
				result = baseUrl + "/DispForm.aspx?ID=" + item.ID.ToString();
			}

			return result;
		}

		public static string GetItemErrorTitle(SPList list, SPListItem item)
		{
			string displayName = null;

			if (item.FileSystemObjectType == SPFileSystemObjectType.Folder)
			{
				displayName = item.Folder.Url;
			}
			else if (list.BaseType == SPBaseType.DocumentLibrary)
			{
				displayName = item.File.Url;
			}
			else
			{
				// The first visible required field with a value wins and ends the loop. Until
				// then, the first non-base text field with a value is kept as a fallback. Null is
				// returned when neither exists.
				foreach (SPField field in list.Fields)
				{
					if (field.Hidden)
						continue;

					if (field.Required)
					{
						object ro = item[field.Id];

						if (ro == null)
							continue;

						displayName = ro.ToString();
						break;
					}
					else if (!field.FromBaseType && field.Type == SPFieldType.Text && displayName == null)
					{
						// use first text field
						object ro = item[field.Id];
						if (ro != null)
						{
							displayName = ro.ToString();
						}
					}
				}
			}

			return displayName;
		}

		public static string ToValidXml(string xml)
		{
			char[] chArray = xml.ToCharArray();

			for (int i = 0; i < chArray.Length; i++)
			{
				char ch = chArray[i];
				switch (ch)
				{
					case '\n':
						continue;
					case '\r':
						continue;
				}

				if (ch != '\t')
				{
					if (ch < ' ' || ch > '\ud7ff')
					{
						if (ch < '\ue000' || ch > '\ufffd')
						{
							chArray[i] = ' ';
						}
					}
				}
			}

			return new string(chArray);
		}

		public static DateTime UTCToLocalTime(SPWeb web, DateTime time)
		{
			SPRegionalSettings regional = web.RegionalSettings;
			// Without regional settings or a time zone the input comes back unchanged, Kind
			// included.
			if (regional != null)
			{
				SPTimeZone tz = regional.TimeZone;
				if (tz != null)
				{
					return new DateTime(tz.UTCToLocalTime(time).Ticks, DateTimeKind.Local);
				}
			}

			return time;
		}

		public static DateTime LocalTimeToUTC(SPWeb web, DateTime time)
		{
			SPRegionalSettings regional = web.RegionalSettings;
			if (regional != null)
			{
				SPTimeZone tz = regional.TimeZone;
				if (tz != null)
				{
					return new DateTime(tz.LocalTimeToUTC(time).Ticks, DateTimeKind.Utc);
				}
			}

			return time;
		}
	}
}
