/*
 * Describes a web part for deployment: zone placement, title, hidden and closed flags, a content
 * attribute, and free text carried as the element's XML text. It can be filled from XML, created
 * under a file, captured from a live WebPart, or copied from another instance, and its setters
 * other than Id refuse changes once frozen. The companion collection holds web parts under either
 * a file or a file version.
 */
namespace AldaTec.Platform.Deployment.Model
{
	using System;
	using System.Xml;
	using System.Xml.Serialization;
	using AldaTec.Diagnostics;

	[XmlRoot("WebPart", Namespace = "http://www.aldatec.example/platform/deployment", IsNullable = false)]
	[Serializable]
	public class BRIRERELWebPartElement : BRIRERELDeploymentElement
	{
		private string _content;
		private string _title;
		private string _zoneId;
		private int _zoneIndex;
		private bool _closed;
		private bool _hidden;

		private string _value;

		public BRIRERELWebPartElement()
		{
		}

		public BRIRERELWebPartElement(BRIRERELFileElement parent)
			: base(parent)
		{
		}

		/// <summary>
		/// An ID of the form g_ plus a GUID with underscores in place of dashes is turned back into
		/// that GUID. An ID that does not parse leaves Id unchanged, and the rest is still
		/// captured.
		/// </summary>
		public BRIRERELWebPartElement(System.Web.UI.WebControls.WebParts.WebPart webPart)
		{
			if (webPart == null)
				throw new ArgumentNullException("webPart");

			try
			{
				var guidStr = webPart.ID;
				guidStr = guidStr.Replace("g_", "");
				guidStr = guidStr.Replace("_", "-");
				Id = new Guid(guidStr);
			}
			catch (FormatException)
			{
				// Can not parse to GUID
			}

			_title = webPart.Title;

			if (webPart.Zone != null)
				_zoneId = webPart.Zone.ID;

			// Content and Value are not captured from the live web part.
			_zoneIndex = webPart.ZoneIndex;
			_hidden = webPart.Hidden;
			_closed = webPart.IsClosed;
		}

		/// <summary>
		/// Copies every field, and the copy shares the source's Id through the base constructor.
		/// </summary>
		internal BRIRERELWebPartElement(BRIRERELWebPartElement source)
			: base(source.Id)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			_content = source._content;
			_title = source._title;
			_zoneId = source._zoneId;
			_zoneIndex = source._zoneIndex;
			_hidden = source._hidden;
			_closed = source._closed;

			_value = source._value;
		}

		#region Properties

		/// <summary>
		/// Id reads and writes ElementId directly, with no FailIfFrozen call in its setter.
		/// </summary>
		[XmlAttribute(AttributeName = "id")]
		public Guid Id
		{
			get { return ElementId; }
			set { ElementId = value; }
		}

		[XmlAttribute(AttributeName = "content")]
		public string Content
		{
			get { return _content; }
			set { FailIfFrozen(); _content = value; }
		}

		[XmlAttribute(AttributeName = "zoneID")]
		public string ZoneID
		{
			get { return _zoneId; }
			set { FailIfFrozen(); _zoneId = value; }
		}

		[XmlAttribute(AttributeName = "zoneIndex")]
		public int ZoneIndex
		{
			get { return _zoneIndex; }
			set { FailIfFrozen(); _zoneIndex = value; }
		}

		[XmlAttribute(AttributeName = "title")]
		public string Title
		{
			get { return _title; }
			set { FailIfFrozen(); _title = value; }
		}

		[XmlAttribute(AttributeName = "hidden")]
		public bool Hidden
		{
			get { return _hidden; }
			set { FailIfFrozen(); _hidden = value; }
		}

		[XmlAttribute(AttributeName = "closed")]
		public bool Closed
		{
			get { return _closed; }
			set { FailIfFrozen(); _closed = value; }
		}

		/// <summary>
		/// XmlText places Value in the element's character content instead of an attribute or child
		/// element.
		/// </summary>
		[XmlText]
		public string Value
		{
			get { return _value; }
			set { FailIfFrozen(); _value = value; }
		}
		#endregion

		public override void Accept(ISPPDeploymentElementVisitor visitor, object context)
		{
			visitor.Visit(this, context);
		}
	}

	[Serializable]
	public class BRIRERELWebPartElementCollection : DeploymentElementCollection<BRIRERELWebPartElement>
	{
		internal BRIRERELWebPartElementCollection()
		{
		}

		internal BRIRERELWebPartElementCollection(BRIRERELFileElement parent)
			: base(parent)
		{

		}

		internal BRIRERELWebPartElementCollection(BRIRERELFileVersionElement parent)
			: base(parent)
		{

		}
	}
}
