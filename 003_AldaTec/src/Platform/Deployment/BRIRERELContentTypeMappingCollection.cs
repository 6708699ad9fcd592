using System;
using Microsoft.SharePoint;
using AldaTec.Platform.Configuration;

namespace AldaTec.Platform.Deployment
{
	/// <summary>
	/// Describes a collection of content type mapping.
	/// </summary>
	public class BRIRERELContentTypeMappingCollection : ConfigurationElementCollection<BRIRERELContentTypeMapping>
	{
		public BRIRERELContentTypeMappingCollection()
		{

		}

		public BRIRERELContentTypeMappingCollection(ConfigurationElement parent)
			: base(parent)
		{

		}

		/// <summary>
		/// Expects exactly one colon, as in "Doc:Report"; any other count is ignored silently, and
		/// a null mapping throws.
		/// </summary>
		public void Add(string mapping)
		{
			var s = mapping.Split(':');
			if (s.Length == 2)
			{
				var sourceContentType = s[0];
				var targetContentType = s[1];

				Add(new BRIRERELContentTypeMapping(sourceContentType, targetContentType));
			}
		}

		public void Add(string sourceContentType, string targetContentType)
		{
			Add(new BRIRERELContentTypeMapping(sourceContentType, targetContentType));
		}

		/// <summary>
		/// Get a target content type based on a source content type.
		/// </summary>
		/// <param name="sourceContentTypeId">ID of source content type.</param>
		/// <param name="sourceContentTypeName">Name of source content type.</param>
		/// <param name="targetContentTypes">Collection of available target content types.</param>
		/// <returns>The mapped target content type, or null if none is found.</returns>
		public SPContentType GetTargetContentType(string sourceContentTypeId, string sourceContentTypeName, SPContentTypeCollection targetContentTypes)
		{
			BRIRERELContentTypeMapping mapping = null;
			// The first mapping whose source matches either the ID or the name, ignoring case,
			// wins, so order in the collection matters.
			foreach (BRIRERELContentTypeMapping ctm in this)
			{
				if (ctm.SourceContentType.Equals(sourceContentTypeId, StringComparison.OrdinalIgnoreCase))
				{
					mapping = ctm;
					break;
				}

				if (ctm.SourceContentType.Equals(sourceContentTypeName, StringComparison.OrdinalIgnoreCase))
				{
					mapping = ctm;
					break;
				}
			}

			if (mapping == null)
			{
				return null;
			}

			// The built-in Document, Folder and Item ID strings are used as prefixes to tell which
			// base type a content type ID derives from.
			var proxyPrefix = SPBuiltInContentTypeId.Document.ToString();
			var folderPrefix = SPBuiltInContentTypeId.Folder.ToString();
			var itemPrefix = SPBuiltInContentTypeId.Item.ToString();

			foreach (SPContentType defaultCt in targetContentTypes)
			{
				// Basic validation
				if (defaultCt.Id == SPContentTypeId.Empty || string.IsNullOrEmpty(defaultCt.Name))
				{
					continue;
				}

				// Skip target content types that do not derive from the same built-in base type
				var targetContentTypeId = defaultCt.Id.ToString();
				// The base-type check applies only to source IDs longer than 6 characters; a name
				// or a short ID skips it.
				if (!string.IsNullOrEmpty(sourceContentTypeId) &&
					sourceContentTypeId.Length > 6 &&
					((sourceContentTypeId.StartsWith(proxyPrefix) && !targetContentTypeId.StartsWith(proxyPrefix)) ||
					(sourceContentTypeId.StartsWith(folderPrefix) && !targetContentTypeId.StartsWith(folderPrefix)) ||
					(sourceContentTypeId.StartsWith(itemPrefix) && !targetContentTypeId.StartsWith(itemPrefix))))
				{
					continue;
				}

				// The target is matched by exact, case-sensitive ID or by name ignoring case; the
				// first candidate in collection order is returned.
				if (targetContentTypeId.Equals(mapping.TargetContentType))
				{
					return defaultCt;
				}

				if (defaultCt.Name.Equals(mapping.TargetContentType, StringComparison.OrdinalIgnoreCase))
				{
					return defaultCt;	
				}
			}

			return null;
		}
	}
}
