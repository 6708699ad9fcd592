/*
 * Holds one pair of source and target content type strings, read from and written to the "source"
 * and "target" XML attributes. The property setters call FailIfFrozen before storing a value.
 * Equality and the hash code combine both strings with the base class's own result.
 */
using System;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using AldaTec.Platform.Configuration;

namespace AldaTec.Platform.Deployment
{
	/// <summary>
	/// Describes a content type mapping.
	/// </summary>
	[Serializable]
	[XmlRoot("ContentTypeMapping", Namespace = "http://www.aldatec.example/platform/deployment", IsNullable = false)]
	public sealed class BRIRERELContentTypeMapping : ConfigurationElement
	{
		#region -- Private fields --
		private string _sourceContentType;
		private string _targetContentType;
		#endregion

		#region -- Public constructors --
		public BRIRERELContentTypeMapping()
		{

		}

		public BRIRERELContentTypeMapping(string sourceContentType, string targetContentType)
		{
			_sourceContentType = sourceContentType;
			_targetContentType = targetContentType;
		}
		#endregion

		#region -- Public properties --
		[XmlAttribute(AttributeName = "source")]
		public string SourceContentType { get { return _sourceContentType; } set { FailIfFrozen(); _sourceContentType = value; } }

		[XmlAttribute(AttributeName = "target")]
		public string TargetContentType { get { return _targetContentType; } set { FailIfFrozen(); _targetContentType = value; } }
		#endregion

		public override string ToString()
		{
			// string.Join turns a null part into an empty string, so source "A" with a null target
			// gives "A:".
			return string.Join(":", new[] { _sourceContentType, _targetContentType });
		}

		#region -- Public overrides --
		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			var ctm = obj as BRIRERELContentTypeMapping;
			if (ctm == null)
			{
				return false;
			}

			// String inequality here is ordinal and case-sensitive, so "Doc" and "doc" do not
			// match.
			if (_sourceContentType != ctm._sourceContentType)
			{
				return false;
			}

			if (_targetContentType != ctm._targetContentType)
			{
				return false;
			}

			// Even when both strings match, the result still depends on the base class's
			// comparison.
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			var hash = base.GetHashCode();
			// Both strings must be non-null, because GetHashCode is called on each. The multiplier
			// 29 folds each string's hash into the running value.
			hash = (29 * hash) + _sourceContentType.GetHashCode();
			hash = (29 * hash) + _targetContentType.GetHashCode();
			return hash;
		}
		#endregion
	}
}
