/*
 * Holds XML-serializable deployment model elements for addressed items, file attachments and audit
 * settings, plus typed collections that tie children to a parent element. An element is filled
 * from a SharePoint file, copied from another element or built by the XML serializer through its
 * public parameterless constructor and setters. Every setter calls FailIfFrozen before it writes,
 * so an element stops accepting changes once it is frozen. Freezing an attachment also freezes its
 * properties or drops an empty set. Accept hands each element to a visitor overload chosen by its
 * concrete type.
 */
namespace AldaTec.Platform.Deployment.Model
{
   using System;
   using System.Xml.Serialization;

   /// <summary>
   /// Base for elements that carry a URL; subclasses must supply ServerUrl, which is excluded from
   /// XML.
   /// </summary>
   public abstract class BRIRERELAddressableElement : BRIRERELDeploymentElement
   {
      protected BRIRERELAddressableElement()
      {
      }

      protected BRIRERELAddressableElement(string url)
      {
         _url = url;
      }

      protected BRIRERELAddressableElement(Guid id, string url)
         : base(id)
      {
         _url = url;
      }

      /// <summary>
      /// Copies the identity through the base constructor and shares the URL string, giving the new
      /// element the same Id as the source.
      /// </summary>
      protected BRIRERELAddressableElement(BRIRERELAddressableElement source)
         : base(source.Id)
      {
         _url = source._url;
      }

      /// <summary>
      /// Exposes the base ElementId as the "id" XML attribute, so the serialized id and the element
      /// identity stay one value.
      /// </summary>
      [XmlAttribute(AttributeName = "id")]
      public Guid Id
      {
         get
         {
            return ElementId;
         }
         set
         {
            ElementId = value;
         }
      }

      [XmlAttribute(AttributeName = "url")]
      public string Url
      {
         get
         {
            return _url;
         }
         set
         {
            // The frozen check comes before the assignment, so a frozen element keeps its old URL
            // when the call fails.
            FailIfFrozen();
            _url = value;
         }
      }

      [XmlIgnore]
      public abstract string ServerUrl { get; }

      private string _url;

   }

   [Serializable]
   [XmlRootAttribute("Attachment", Namespace = "http://www.vendor.example/platform/deployment", IsNullable = false)]
   public class BRIRERELAttachmentElement : BRIRERELDeploymentElement
   {
      public BRIRERELAttachmentElement()
      {
      }

      public BRIRERELAttachmentElement(string url, string content)
      {
         _url = url;
         _content = content;
      }

      /// <summary>
      /// Builds an attachment from a live SharePoint file; both timestamps are converted to UTC so
      /// serialized values do not depend on the server's time zone.
      /// </summary>
      public BRIRERELAttachmentElement(Microsoft.SharePoint.SPFile file)
      {
         if (file == null)
         {
            throw new ArgumentNullException("file");
         }
         _url = file.Url;
         _created = file.TimeCreated.ToUniversalTime();
         _modified = file.TimeLastModified.ToUniversalTime();
         // An SPException while resolving the author is swallowed, and Author then keeps its
         // default of 0, so one unreadable user does not stop the whole attachment from loading.
         try
         {
            var author = file.Author;
            if (author != null)
            {
               _author = author.ID;
            }
         }
         catch (Microsoft.SharePoint.SPException)
         {
         }

         // Same handling as for the author: a failed editor lookup leaves Editor at 0.
         try
         {
            var editor = file.ModifiedBy;
            if (editor != null)
            {
               _editor = editor.ID;
            }
         }
         catch (Microsoft.SharePoint.SPException)
         {
         }
      }

      /// <summary>
      /// Member-wise copy that keeps the source's ElementId, so the copy has the same identity.
      /// </summary>
      internal BRIRERELAttachmentElement(BRIRERELAttachmentElement source)
         : base(source.ElementId)
      {
         if (source == null)
         {
            throw new ArgumentNullException("source");
         }
         _url = source._url;
         _created = source._created;
         _modified = source._modified;
         _author = source._author;
         _editor = source._editor;
         _content = source._content;
      }

      [XmlIgnore]
      public BRIRERELListItemElement ParentItem
      {
         get
         {
            // Assumes the attachment sits in an BRIRERELAttachmentElementCollection whose parent is a
            // list item. A detached attachment, or one in another kind of collection, fails here
            // instead of returning null.
            return (BRIRERELListItemElement)((BRIRERELAttachmentElementCollection)ParentElement).ParentElement;
         }
      }

      [XmlAttribute(AttributeName = "url")]
      public string Url
      {
         get
         {
            return _url;
         }
         set
         {
            FailIfFrozen();
            _url = value;
         }
      }

      [XmlAttribute(DataType = "dateTime", AttributeName = "created")]
      public DateTime Created
      {
         get
         {
            return _created;
         }
         set
         {
            FailIfFrozen();
            _created = value;
         }
      }

      [XmlAttribute(DataType = "dateTime", AttributeName = "modified")]
      public DateTime Modified
      {
         get
         {
            return _modified;
         }
         set
         {
            FailIfFrozen();
            _modified = value;
         }
      }

      [XmlAttribute(AttributeName = "author")]
      public Int32 Author
      {
         get
         {
            return _author;
         }
         set
         {
            FailIfFrozen();
            _author = value;
         }
      }

      [XmlAttribute(AttributeName = "editor")]
      public Int32 Editor
      {
         get
         {
            return _editor;
         }
         set
         {
            FailIfFrozen();
            _editor = value;
         }
      }

      [XmlAttribute(AttributeName = "content")]
      public string Content
      {
         get
         {
            return _content;
         }
         set
         {
            FailIfFrozen();
            _content = value;
         }
      }

      [XmlArray(ElementName = "Properties")]
      [XmlArrayItem(ElementName = "Property")]
      public BRIRERELPropertyElementCollection Properties
      {
         // Creates the collection on first read, with this attachment as its parent, but only
         // while the element is not frozen; a frozen attachment with no properties returns null,
         // so callers should check HasProperties first.
         get
         {
            if (_properties == null && !IsFrozen)
            {
               _properties = new BRIRERELPropertyElementCollection(this);
            }
            return _properties;
         }
      }

      [XmlIgnore]
      public bool HasProperties
      {
         get
         {
            // Reads the field and not the Properties getter, so asking does not create an empty
            // collection.
            return _properties != null && _properties.Count > 0;
         }
      }

      [XmlIgnore]
      public string Filename
      {
         get
         {
            // Returns the text after the last '/', for example "/sites/a/Docs/report.txt" gives
            // "report.txt"; with no slash, LastIndexOf is -1 and Substring(0) returns the whole
            // URL.
            if (String.IsNullOrEmpty(_url))
            {
               return null;
            }
            return _url.Substring(_url.LastIndexOf('/') + 1);
         }
      }

      /// <summary>
      /// On freeze, a non-empty property set is frozen with the element, and an empty one is
      /// dropped to null, so the serialized form has no empty Properties list.
      /// </summary>
      protected override void OnFreeze()
      {
         if (HasProperties)
         {
            _properties.Freeze();
         }
         else
         {
            _properties = null;
         }
      }

      /// <summary>
      /// Passing this with its concrete static type makes the compiler pick the visitor's
      /// attachment overload, which is how visitors tell element kinds apart.
      /// </summary>
      public override void Accept(ISPPDeploymentElementVisitor visitor, object context)
      {
         visitor.Visit(this, context);
      }

      private string _url;
      private DateTime _created;
      private DateTime _modified;
      private Int32 _author;
      private Int32 _editor;
      private string _content;
      private BRIRERELPropertyElementCollection _properties;
   }

   [Serializable]
   public class BRIRERELAttachmentElementCollection : DeploymentElementCollection<BRIRERELAttachmentElement>
   {
      internal BRIRERELAttachmentElementCollection()
      {
      }

      internal BRIRERELAttachmentElementCollection(BRIRERELListItemElement parentElement)
         : base(parentElement)
      {
      }
   }

   [Serializable]
   [XmlRootAttribute("AuditSettings", Namespace = "http://www.vendor.example/platform/deployment", IsNullable = false)]
   public class BRIRERELAuditSettingsElement : BRIRERELDeploymentElement
   {
      public BRIRERELAuditSettingsElement()
      {
      }

      /// <summary>
      /// Both arguments are optional: parent goes to the base constructor, and when source is
      /// given, all four settings are copied from it; with no source the settings keep their
      /// default values.
      /// </summary>
      public BRIRERELAuditSettingsElement(BRIRERELDeploymentElement parent = null, BRIRERELAuditSettingsElement source = null)
         : base(parent)
      {
         if (source != null)
         {
            _flags = source._flags;
            _trimAuditLog = source._trimAuditLog;
            _trimmingRetention = source._trimmingRetention;
            _trimmingCallout = source._trimmingCallout;
         }
      }

      [XmlAttribute(AttributeName = "flags")]
      public int Flags
      {
         get
         {
            return _flags;
         }
         set
         {
            FailIfFrozen();
            _flags = value;
         }
      }

      [XmlAttribute(AttributeName = "trim")]
      public bool TrimAuditLog
      {
         get
         {
            return _trimAuditLog;
         }
         set
         {
            FailIfFrozen();
            _trimAuditLog = value;
         }
      }

      /// <summary>
      /// Unlike flags and trim, which are XML attributes, the retention and callout values are
      /// written as child elements.
      /// </summary>
      [XmlElement(ElementName = "TrimmingRetention")]
      public int TrimmingRetention
      {
         get
         {
            return _trimmingRetention;
         }
         set
         {
            FailIfFrozen();
            _trimmingRetention = value;
         }
      }

      [XmlElement(ElementName = "TrimmingCallout")]
      public string TrimmingCallout
      {
         get
         {
            return _trimmingCallout;
         }
         set
         {
            FailIfFrozen();
            _trimmingCallout = value;
         }
      }

      public override void Accept(ISPPDeploymentElementVisitor visitor, object context)
      {
         visitor.Visit(this, context);
      }

      private int _flags;
      private int _trimmingRetention;
      private bool _trimAuditLog;
      private string _trimmingCallout;
   }

   [Serializable]
   public class BRIRERELContentTypeElementCollection : DeploymentElementCollection<BRIRERELContentTypeElement>
   {
      internal BRIRERELContentTypeElementCollection()
      {
      }

      internal BRIRERELContentTypeElementCollection(BRIRERELWebElement parentElement)
         : base(parentElement)
      {
      }

      internal BRIRERELContentTypeElementCollection(BRIRERELListElement parentElement)
         : base(parentElement)
      {
      }
   }
}
