using System;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using AldaTec.Common;
using AldaTec.Platform.Extensions;

using SPFileSystemObjectType = Microsoft.SharePoint.SPFileSystemObjectType;

namespace AldaTec.Platform.Deployment.Model
{
   /// <summary>
   /// The deployment element for a list item in a <see cref="BRIRERELDeploymentManifest"/>.
   /// </summary>
   [XmlRoot(ElementName = "ListItem", Namespace = "http://www.aldatec.com/platform/deployment", IsNullable = false)]
   [Serializable]
   public class BRIRERELListItemElement : BRIRERELAddressableElement
   {
      private Int32 _id;
      private SPFileSystemObjectType _type;
      /// <summary>
      /// MinValue stands for "no created date". It stays when the source item has no Created value.
      /// </summary>
      private DateTime _created = DateTime.MinValue;
      private Int32 _author;
      private BRIRERELRoleAssignmentElementCollection _roleAssignments;
      private BRIRERELListItemVersionElementCollection _versions;
      private BRIRERELPropertyElementCollection _properties;
      private BRIRERELAttachmentElementCollection _attachments; 

      /// <summary>
      /// Initializes a new instance of the BRIRERELListItemElement class.
      /// </summary>
      public BRIRERELListItemElement() { }

      /// <summary>
      /// Initializes a new instance of the BRIRERELListItemElement class with the specified id.
      /// </summary>
      /// <param name="id">The uniqueid of the list item relative to its parent list.</param>
      public BRIRERELListItemElement(Int32 id)
      {
         this._id = id;
      }

      /// <summary>
      /// Initializes a new instance of the BRIRERELListItemElement class by copying an existing instance.
      /// </summary>
      /// <param name="source">The BRIRERELListItemElement object to copy.</param>
      public BRIRERELListItemElement(BRIRERELListItemElement source)
         : base(source)
      {
         if (source == null)
            throw new ArgumentNullException("source");

         // Only the scalar values are copied. Role assignments, versions, properties and
         // attachments start empty in the copy.
         this._id = source._id;
         this._type = source._type;
         this._created = source._created;
         this._author = source._author;
      }

      /// <summary>
      /// Initializes a new instance of the BRIRERELListItemElement class by extracting information from a source list item.
      /// </summary>
      /// <param name="source">The list item being copied.</param>
      public BRIRERELListItemElement(SPListItem source)
         : base(source.UniqueId, source.Url)
      {

         if (source == null)
            throw new ArgumentNullException("source");

         this._id = source.ID;
         this._type = source.FileSystemObjectType;
         // A missing Created value leaves _created at MinValue. A present value must be a boxed
         // DateTime, or the unboxing cast throws.
         object val = source.TryGetValue("Created");
         if (val != null)
            this._created = (DateTime)val;
         this._author = source.GetUserIDFromUserField("Author");
      }


      // attributes

      /// <summary>
      /// Gets or sets the item identifier.
      /// </summary>
      [XmlAttribute(AttributeName = "itemId")]
      public Int32 IntId
      {

         get
         {
            return this._id;
         }

         set
         {
            FailIfFrozen();
            this._id = value;
         }

      }

      /// <summary>
      /// Gets or sets the file system object type.
      /// </summary>
      [XmlAttribute(AttributeName = "type")]
      public SPFileSystemObjectType Type
      {

         get
         {
            return this._type;
         }

         set
         {
            FailIfFrozen();
            this._type = value;
         }

      }
      /// <summary>
      /// Gets or sets the created date.
      /// </summary>
      [XmlAttribute(DataType = "dateTime", AttributeName = "created")]
      public DateTime Created
      {
         get
         {
            return this._created;
         }
         set
         {
            FailIfFrozen();
            this._created = value;
         }
      }
      /// <summary>
      /// Gets or sets the user id of the author.
      /// </summary>
      [XmlAttribute(AttributeName = "author")]
      public Int32 Author
      {
         get
         {
            return this._author;
         }
         set
         {
            FailIfFrozen();
            this._author = value;
         }
      }

      /// <summary>
      /// Gets the collection of role assignments that have been defined for the list item.
      /// </summary>
      [XmlArray(ElementName = "RoleAssignments")]
      [XmlArrayItem(ElementName = "RoleAssignment")]
      public BRIRERELRoleAssignmentElementCollection RoleAssignments
      {
         get
         {
            if (_roleAssignments == null && !IsFrozen)
            {
               _roleAssignments = new BRIRERELRoleAssignmentElementCollection(this);
            }
            return _roleAssignments;
         }
      }

      /// <summary>
      /// Gets the collection of versions that have been defined for the listitem.
      /// </summary>
      [XmlArray(ElementName = "Versions")]
      [XmlArrayItem(ElementName = "Version")]
      public BRIRERELListItemVersionElementCollection Versions
      {
         get
         {
            if (_versions == null && !IsFrozen)
            {
               _versions = new BRIRERELListItemVersionElementCollection(this);
            }
            return _versions;
         }
      }

      /// <summary>
      /// Gets the collection of BRIRERELPropertyElement objects that represent the 
      /// properties that have been defined for the list item.
      /// </summary>
      [XmlArray(ElementName = "Properties")]
      [XmlArrayItem(ElementName = "Property")]
      public BRIRERELPropertyElementCollection Properties
      {
         get
         {
            if (_properties == null && !IsFrozen)
            {
               _properties = new BRIRERELPropertyElementCollection(this);
            }
            return _properties;
         }
      }

      /// <summary>
      /// Gets the collection of list item attachments.
      /// </summary>
      [XmlArray(ElementName = "Attachments")]
      [XmlArrayItem(ElementName = "Attachment")]
      public BRIRERELAttachmentElementCollection Attachments
      {
         get
         {
            if (_attachments == null && !IsFrozen)
            {
               _attachments = new BRIRERELAttachmentElementCollection(this);
            }
            return _attachments;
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
            // This assumes the item sits in a BRIRERELListItemElementCollection that is owned by a
            // list.
            return (BRIRERELListElement)((BRIRERELListItemElementCollection)ParentElement).ParentElement;
         }
      }

      [XmlIgnore]
      public BRIRERELFileElement File 
      { 
         get 
         { 
            // The file is looked up in the manifest by this item's Id on every call; nothing is
            // cached.
            return this.Manifest.GetFile(this.Id); 
         } 
      }

      [XmlIgnore]
      public BRIRERELFolderElement Folder
      {
         get
         {
            return this.Manifest.GetFolder(this.Id);
         }
      }


      [XmlIgnore]
      public Boolean HasRoleAssignments
      {
         get
         {
            return (_roleAssignments != null && _roleAssignments.Count > 0);
         }
      }

      [XmlIgnore]
      public Boolean HasVersions
      {
         get
         {
            return (_versions != null && _versions.Count > 0);
         }
      }

      [XmlIgnore]
      public Boolean HasProperties
      {
         get
         {
            return (_properties != null && _properties.Count > 0);
         }
      }

      [XmlIgnore]
      public Boolean HasAttachments
      {
         get
         {
            return (_attachments != null && _attachments.Count > 0);
         }
      }

      [XmlIgnore]
      public Boolean IsRecord
      {
         get
         {
            // Any non-empty value of this property marks the item as a record. The content of the
            // value is not examined further.
            BRIRERELPropertyElement propertyElement = (this.Properties == null) ? null : this.Properties["ecm_RecordRestrictions"];
            if ((propertyElement != null) && (!String.IsNullOrEmpty(propertyElement.ValueStr)))
            {
               return true;
            }
            return false;
         }
      }

      [XmlIgnore]
      public Boolean IsOnHold
      {
         get
         {
            BRIRERELPropertyElement propertyElement = (this.Properties == null) ? null : this.Properties["ecm_ItemLockHolders"];
            // The item counts as on hold only when the lock holders value contains the hold marker
            // as a case-sensitive substring.
            if ((propertyElement != null) && (!String.IsNullOrEmpty(propertyElement.ValueStr)) && (propertyElement.ValueStr.Contains("_dlc_holds_lock")))
            {
               return true;
            }
            return false;
         }
      }

      [XmlIgnore]
      public BRIRERELListItemVersionElement LastVersion
      {
         get
         {
            // Returns the last entry in collection order, not the highest label. Returns null when
            // there are no versions.
            if (this._versions != null && this._versions.Count > 0) {
               return this._versions[this._versions.Count - 1];
            }
            return null;
         }
      }

      [XmlIgnore]
      public String Name
      {
         get
         {
            String name = null;

            if (this.Url != null)
            {
               // Takes the text after the last '/', so "Docs/a/b.docx" gives "b.docx". With no '/'
               // or only a leading one (i is -1 or 0), the whole url is returned, so "/b.docx"
               // stays "/b.docx". A null url gives null.
               Int32 i = this.Url.LastIndexOf('/');

               if (i > 0)
                  name = this.Url.Substring(i + 1);
               else
                  name = this.Url;
            }

            return name;
         }
      }

      [XmlIgnore]
      public override String ServerUrl
      {
         get
         {
            // Requires both a parent list and that list's parent web.
            return AldaTec.Common.Url.Combine(this.ParentList.ParentWeb.ServerUrl, this.Url);
         }
      }

      public BRIRERELListItemVersionElement GetVersion(String version)
      {
         // Returns null when no versions collection exists yet, and does not create one.
         if (_versions == null)
            return null;

         return _versions.GetVersion(version);
      }

      protected override void OnFreeze()
      {

         // Role Assignments
         if (HasRoleAssignments)
            this._roleAssignments.Freeze();
         else
            this._roleAssignments = null;

         // Versions
         if (HasVersions)
            this._versions.Freeze();
         else
            this._versions = null;

         // Properties
         if (HasProperties)
            this._properties.Freeze();
         else
            this._properties = null;

         // Attachments
         if (HasAttachments)
            this._attachments.Freeze();
         else
            this._attachments = null;

      }


      public override void Accept(ISPPDeploymentElementVisitor visitor, Object context)
      {
         visitor.Visit(this, context);
      }
   }

   /// <summary>
   /// The strongly typed collection containing BRIRERELListItemElement objects.
   /// </summary>
   [Serializable]
   public class BRIRERELListItemElementCollection : DeploymentElementCollection<BRIRERELListItemElement>
   {
      internal BRIRERELListItemElementCollection() { }
      internal BRIRERELListItemElementCollection(BRIRERELListElement parentElement)
         : base(parentElement)
      {
      }

      [XmlIgnore]
      public BRIRERELWebElement ParentWeb
      {
         get
         {
            return ((BRIRERELListElement)this.ParentElement).ParentWeb;
         }
      }

      public BRIRERELListItemElement GetItem(Int32 id)
      {
         // A linear scan. With duplicate ids the first match wins; null means no match.
         for (int i = this.Count, ei = 0; ei < i; ei++)
         {
            BRIRERELListItemElement item = this[ei];
            if (item.IntId == id)
            {
               return item;
            }
         }
         return null;
      }

      public BRIRERELListItemElement GetItem(String url)
      {
         Int32 c = this.Count;

         // A leading '/' means a server-relative url, which is matched against ServerUrl. Anything
         // else is matched against the item's own Url. Both comparisons ignore case, and url must
         // not be null.
         if (url.StartsWith("/"))
         {
            for (int i = 0; i < c; i++)
            {
               BRIRERELListItemElement item = this[i];
               if (url.Equals(item.ServerUrl, StringComparison.OrdinalIgnoreCase))
               {
                  return item;
               }
            }
         }
         else
         {
            for (int i = 0; i < c; i++)
            {
               BRIRERELListItemElement item = this[i];
               if (url.Equals(item.Url, StringComparison.OrdinalIgnoreCase))
               {
                  return item;
               }
            }
         }

         return null;
      }
   }
}
