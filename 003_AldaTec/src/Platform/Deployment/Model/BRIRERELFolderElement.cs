/*
 * Models a folder as an XML-serializable deployment element that sits under a web. Constructors
 * fill it from an SPFolder, from an SPList and SPListItem pair (timestamps, author and editor ids,
 * list and item ids), or by copying another folder element. Every setter calls FailIfFrozen, so
 * values can only change before the element is frozen; OnFreeze then freezes a non-empty property
 * collection or drops an empty one. ParentWeb climbs through the owning
 * BRIRERELFolderElementCollection, and ServerUrl and Item both resolve against that web, so they
 * work only on an attached folder.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using AldaTec.Common;
using AldaTec.Platform.Extensions;

namespace AldaTec.Platform.Deployment.Model {
    [Serializable]
    [XmlRoot(Namespace = "http://www.aldatec.com/platform/deployment", ElementName = "Folder",
        IsNullable = false)]
    public class BRIRERELFolderElement : BRIRERELAddressableElement {
        private DateTime _created;
        private DateTime _modified;
        private int _author;
        private int _editor;
        private string _listId;
        private int _itemId;
        private BRIRERELPropertyElementCollection _properties;
        public BRIRERELFolderElement() {}
        public BRIRERELFolderElement(string url) : base(url) {}

        /// <summary>
        /// Only the scalar fields are copied; _properties is not, so the copy starts with no
        /// properties until some are added.
        /// </summary>
        internal BRIRERELFolderElement(BRIRERELFolderElement source) : base(source) {
            _created = source._created;
            _modified = source._modified;
            _author = source._author;
            _editor = source._editor;
            _listId = source._listId;
            _itemId = source._itemId;
        }

        internal BRIRERELFolderElement(SPFolder folder) : base(folder.UniqueId, folder.Url) {}

        /// <summary>
        /// The base call reads item.UniqueId and item.Url before the null checks below run.
        /// </summary>
        internal BRIRERELFolderElement(SPList list, SPListItem item) : base(item.UniqueId, item.Url) {
            if (list == null) {
                throw new ArgumentNullException("list");
            }
            if (item == null) {
                throw new ArgumentNullException("item");
            }
            object created = item.TryGetValue("Created");

            if (created != null) {
                // Values are stored in UTC; a missing field leaves default(DateTime) in place.
                _created = ((DateTime)created).ToUniversalTime();
            }

            object modified = item.TryGetValue("Modified");
            if (modified != null) {
                _modified = ((DateTime)modified).ToUniversalTime();
            }

            _author = item.GetUserIDFromUserField("Author");
            _editor = item.GetUserIDFromUserField("Editor");
            _itemId = item.ID;
            // The "D" format gives the hyphenated 36-character form, which Item later parses back
            // with new Guid.
            _listId = list.ID.ToString("D");
        }

        [XmlIgnore]
        public BRIRERELWebElement ParentWeb {
            // Assumes the folder sits in a BRIRERELFolderElementCollection owned by a web. A detached
            // folder fails here.
            get { return (BRIRERELWebElement)((BRIRERELFolderElementCollection)ParentElement).ParentElement; }
        }

        [XmlAttribute(DataType = "dateTime", AttributeName = "created")]
        public DateTime Created {
            get { return _created; }
            set {
                FailIfFrozen();
                _created = value;
            }
        }

        [XmlAttribute(DataType = "dateTime", AttributeName = "modified")]
        public DateTime Modified {
            get { return _modified; }
            set {
                FailIfFrozen();
                _modified = value;
            }
        }

        [XmlAttribute(AttributeName = "author")]
        public int Author {
            get { return _author; }
            set {
                FailIfFrozen();
                _author = value;
            }
        }

        [XmlAttribute(AttributeName = "editor")]
        public int Editor {
            get { return _editor; }
            set {
                FailIfFrozen();
                _editor = value;
            }
        }

        [XmlAttribute(AttributeName = "listId")]
        public string ListId {
            get { return _listId; }
            set {
                FailIfFrozen();
                _listId = value;
            }
        }

        [XmlAttribute(AttributeName = "itemId")]
        [DefaultValue((int)0)]
        public int ItemId {
            get { return _itemId; }
            set {
                FailIfFrozen();
                _itemId = value;
            }
        }

        [XmlArray(ElementName = "Properties")]
        [XmlArrayItem(ElementName = "Property")]
        public BRIRERELPropertyElementCollection Properties {
            // The collection is created on first access, but only while unfrozen; after a freeze
            // that dropped an empty collection this returns null, so callers must handle null.
            get {
                if (_properties == null && !IsFrozen) {
                    _properties = new BRIRERELPropertyElementCollection(this);
                }
                return _properties;
            }
        }

        [XmlIgnore]
        public bool HasProperties {
            // Reads the field directly so the check never creates an empty collection.
            get { return _properties != null && _properties.Count > 0; }
        }

        [XmlIgnore]
        public override string ServerUrl {
            get { return Common.Url.Combine(ParentWeb.ServerUrl, Url); }
        }

        [XmlIgnore]
        public BRIRERELListItemElement Item {
            get {
                // Both ids are needed; the result is null when either is missing, the list is not
                // found in the parent web, or the list has no items.
                if (!String.IsNullOrEmpty(_listId) && _itemId > 0) {
                    BRIRERELListElement list = ParentWeb.Lists[new Guid(_listId)];
                    if (list != null && list.HasItems) {
                        return list.Items.GetItem(_itemId);
                    }
                }
                return null;
            }
        }

        protected override void OnFreeze() {
            if (HasProperties) {
                _properties.Freeze();
            } else {
                // Setting an empty collection to null keeps XmlSerializer from writing an empty
                // Properties element.
                _properties = null;
            }
        }

        public override void Accept(ISPPDeploymentElementVisitor visitor, object context) {
            visitor.Visit(this, context);
        }
    }

    [Serializable]
    public class BRIRERELFolderElementCollection : DeploymentElementCollection<BRIRERELFolderElement> {
        internal BRIRERELFolderElementCollection() {}

        /// <summary>
        /// The web becomes ParentElement, which ParentWeb here and in each folder casts back.
        /// </summary>
        internal BRIRERELFolderElementCollection(BRIRERELWebElement web) : base(web) {}

        [XmlIgnore]
        public BRIRERELWebElement ParentWeb { get { return (BRIRERELWebElement)ParentElement; } }
    }
}
