/*
 * Models one version of a list item as an XML-serializable deployment element, holding its
 * modified date, editor ID, version label, content type and moderation status. An instance is
 * created empty for deserialization, from a version label, by copying another element, or by
 * reading a live SPListItem or SPListItemVersion. Every setter calls FailIfFrozen, so values can
 * change only before Freeze. OnFreeze either freezes the field-value collection or drops an empty
 * one, after which Fields can return null. ParentList climbs the parent chain to find the owning
 * list.
 */
using System;
using System.ComponentModel;
using AldaTec.Common;
using AldaTec.ComponentModel;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using System.Security.Cryptography;
using AldaTec.Platform.Extensions;

namespace AldaTec.Platform.Deployment.Model
{
   [XmlRoot(ElementName = "ListItemVersion", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
   [Serializable]
   public class BRIRERELListItemVersionElement : BRIRERELDeploymentElement
   {
      /// <summary>
      /// DateTime.MinValue marks that no modified date was read, and it stays when the source has
      /// no "Modified" value.
      /// </summary>
      private DateTime _modified = DateTime.MinValue;
      private Int32 _editor;
      private String _version;
      private String _contentType;
      private String _contentTypeId;
      private String _moderationStatus;
      private BRIRERELFieldValueElementCollection _fields;

      /// <summary>
      /// Initializes a new instance of the BRIRERELListItemVersionElement class.
      /// </summary>
      public BRIRERELListItemVersionElement() { }

      /// <summary>
      /// Initializes a new instance of the BRIRERELListItemVersionElement class with the specified version label.
      /// </summary>
      /// <param name="version">The version label.</param>
      public BRIRERELListItemVersionElement(String version)
      {
         this._version = version;
      }

      /// <summary>
      /// Initializes a new instance of the BRIRERELListItemVersionElement class by copying an existing instance.
      /// </summary>
      /// <param name="source">The BRIRERELListItemVersionElement object to copy.</param>
      internal BRIRERELListItemVersionElement(BRIRERELListItemVersionElement source)
         : base(source.ElementId)
      {
         if (source == null)
            throw new ArgumentNullException("source");

         // Field values are not copied, so the copy starts with no Fields collection until Fields
         // is first read.
         this._modified = source._modified;
         this._editor = source._editor;
         this._version = source._version;
         this._contentType = source._contentType;
         this._contentTypeId = source._contentTypeId;
         this._moderationStatus = source._moderationStatus;
      }

      internal BRIRERELListItemVersionElement(SPListItem source)
      {

         if (source == null)
            throw new ArgumentNullException("source");

         // A null value leaves _modified at DateTime.MinValue, while a non-null value is cast
         // straight to DateTime.
         object val = source.TryGetValue("Modified");
         if (val != null)
            this._modified = (DateTime)val;
         // The editor is kept as a numeric user ID taken from the "Editor" user field, not as a
         // user name.
         this._editor = source.GetUserIDFromUserField("Editor");
         // The "as" cast yields null when the label is missing or not a string.
         this._version = source.TryGetValue("_UIVersionString") as String;
         // Content type name and ID both stay null when the item has no content type.
         SPContentType contentType = source.ContentType;
         if (contentType != null) 
         {
            this._contentType = contentType.Name;
            this._contentTypeId = contentType.Id.ToString();
         }
         if (source.ModerationInformation != null)
         {
            // The status is stored as the enum member's name, not its number.
            this._moderationStatus = source.ModerationInformation.Status.ToString();
         }
      }

      internal BRIRERELListItemVersionElement(SPListItemVersion source)
      {
         if (source == null)
            throw new ArgumentNullException("source");

         object val = source.TryGetValue("Modified");
         if (val != null) 
         {
            this._modified = (DateTime)val;
            // Rebuilding from the ticks keeps the clock value but marks it as UTC without
            // converting it. For example, 10:00 of unspecified kind becomes 10:00 UTC. The
            // SPListItem constructor does not do this, so the two paths can produce different
            // kinds.
            this._modified = new DateTime(this._modified.Ticks, DateTimeKind.Utc);
         }

         this._editor = source.GetUserIDFromUserField("Editor");
         this._version = source.VersionLabel;
         // The content type is read from the parent item, not from the version, so every version
         // built here gets the item's current content type.
         SPContentType contentType = source.ListItem.ContentType;
         if (contentType != null)
         {
            this._contentType = contentType.Name;
            this._contentTypeId = contentType.Id.ToString();
         }
         // "_ModerationStatus" is read as a string holding a number. For example, "2" parses to 2,
         // is cast to SPModerationStatusType, and is stored as that member's name. A missing or
         // non-numeric value leaves _moderationStatus null.
         string moderationStatus = source.TryGetValue("_ModerationStatus") as string;
         int nModerationStatus;
         if (moderationStatus != null)
         {
            if (int.TryParse(moderationStatus, out nModerationStatus))
            {
               SPModerationStatusType status = (SPModerationStatusType) nModerationStatus;
               this._moderationStatus = status.ToString();
            }
         }
      }


      /// <summary>
      /// Gets or sets the modified date for this version.
      /// </summary>
      [XmlAttribute(DataType = "dateTime", AttributeName = "modified")]
      public DateTime Modified
      {

         get
         {
            return this._modified;
         }

         set
         {
            // Each setter fails once the element is frozen, so values are fixed after Freeze.
            FailIfFrozen();
            this._modified = value;
         }

      }

      /// <summary>
      /// Gets or sets the modified by user id for this version.
      /// </summary>
      [XmlAttribute(AttributeName = "editor")]
      public Int32 Editor
      {

         get
         {
            return this._editor;
         }

         set
         {
            FailIfFrozen();
            this._editor = value;
         }

      }

      /// <summary>
      /// Gets or sets the version string for this version
      /// </summary>
      [XmlAttribute(AttributeName = "version")]
      public String Version
      {
         get
         {
            return this._version;
         }
         set
         {
            FailIfFrozen();
            this._version = value;
         }
      }

      /// <summary>
      /// Gets or sets the content type name for this version.
      /// </summary>
      [XmlAttribute(AttributeName = "contentType")]
      public String ContentType
      {
         get
         {
            return this._contentType;
         }
         set
         {
            FailIfFrozen();
            this._contentType = value;
         }
      }

      /// <summary>
      /// Gets or sets the content type id for this version.
      /// </summary>
      [XmlAttribute(AttributeName = "contentTypeId")]
      public String ContentTypeId
      {
         get
         {
            return this._contentTypeId;
         }
         set
         {
            FailIfFrozen();
            this._contentTypeId = value;
         }
      }

      /// <summary>
      /// Gets or set the moderation status of the version.
      /// </summary>
      [XmlAttribute(AttributeName = "moderationStatus")]
      public String ModerationStatus
      {
         get
         {
            return this._moderationStatus;
         }
         set
         {
            FailIfFrozen();
            this._moderationStatus = value;
         }
      }

      [XmlArray(ElementName = "Fields")]
      [XmlArrayItem(ElementName = "Field")]
      public BRIRERELFieldValueElementCollection Fields
      {
         get
         {
            // The collection is created lazily, with this version as its parent, and only while
            // the element is unfrozen. After freezing, a null collection stays null.
            if (_fields == null && !IsFrozen)
            {
               _fields = new BRIRERELFieldValueElementCollection(this);
            }
            return _fields;
         }
      }

      [XmlIgnore]
      public Boolean HasFields
      {
         get
         {
            // This reads the field directly rather than the Fields getter, so checking it never
            // creates an empty collection.
            return (this._fields != null && this._fields.Count > 0);
         }
      }

      /// <summary>
      /// Gets the parent list element.
      /// </summary>
      [XmlIgnore]
      public BRIRERELListElement ParentList
      {
         get
         {
            BRIRERELListElement parentList = null;

            // Walks up the ParentElement links and returns the first ancestor that is a list, or
            // null if none is.
            IElement currentElement = ParentElement;
            while (currentElement != null)
            {
               parentList = currentElement as BRIRERELListElement;
               if (parentList != null)
                  break;

               currentElement = currentElement.ParentElement;
            }

            return parentList;
         }
      }

      /// <summary>
      /// A non-empty collection is frozen with the element. An empty one is discarded, so HasFields
      /// stays false and Fields returns null afterwards.
      /// </summary>
      protected override void OnFreeze()
      {

         // Fields
         if (HasFields)
            this._fields.Freeze();
         else
            this._fields = null;
      }

      public override void Accept(ISPPDeploymentElementVisitor visitor, Object context)
      {
         // Passing this with its static type makes the visitor run its overload for list item
         // versions.
         visitor.Visit(this, context);
      }
   }
}
