/*
 * Models a site collection's user as a manifest element whose id, login, name, e-mail and two
 * flags are written as XML attributes, and keeps a site's users in a collection that can find one
 * by id. An element can be filled from an SPUser, copied from another element, or set property by
 * property until it is frozen. The collection mirrors its members in a dictionary keyed by IntId.
 * Its add, remove and clear events keep that dictionary in step, and GetByID fills it lazily when
 * it is empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using AldaTec.Collections.Generic;

namespace AldaTec.Platform.Deployment.Model {
    /// <summary>
    /// User of a site collection: id, login, display name, e-mail and whether the user is a site
    /// administrator or a domain group. Setters go through FailIfFrozen.
    /// </summary>
    [Serializable]
    [XmlRoot(Namespace = "http://www.aldatec.com/platform/deployment", ElementName = "User",
        IsNullable = false)]
    public class BRIRERELUserElement : BRIRERELDeploymentElement {
        private int _id;
        private string _login;
        private string _name;
        private string _email;
        private bool _siteAdmin;
        private bool _domainGroup;

        public BRIRERELUserElement() {}

        public BRIRERELUserElement(int id, string login) {
            _id = id;
            _login = login;
        }

        /// <summary>
        /// Copies every field and hands the source's ElementId to the base, so the copy keeps the
        /// same element id.
        /// </summary>
        internal BRIRERELUserElement(BRIRERELUserElement source) : base(source.ElementId) {
            _id = source._id;
            _login = source._login;
            _name = source._name;
            _email = source._email;
            _siteAdmin = source._siteAdmin;
            _domainGroup = source._domainGroup;
        }

        /// <summary>
        /// Takes a snapshot of the SPUser's values at construction; a null user throws
        /// ArgumentNullException before any property is read.
        /// </summary>
        public BRIRERELUserElement(SPUser user) {
            if (user == null) {
                throw new ArgumentNullException("user");
            }

            _id = user.ID;
            _login = user.LoginName;
            _name = user.Name;
            _email = user.Email;
            _siteAdmin = user.IsSiteAdmin;
            _domainGroup = user.IsDomainGroup;
        }

        [XmlIgnore]
        public BRIRERELSiteElement ParentSite {
            // Walks up two levels: the element's parent is the user collection, and that
            // collection's parent is the site. Another kind of parent throws InvalidCastException,
            // and a null parent throws NullReferenceException on the second step.
            get { return (BRIRERELSiteElement)((BRIRERELUserElementCollection)ParentElement).ParentElement; }
        }

        [XmlAttribute(AttributeName = "id")]
        public int IntId {
            get { return _id; }
            set {
                FailIfFrozen();
                _id = value;
            }
        }

        [XmlAttribute(AttributeName = "login")]
        public string Login {
            get { return _login; }
            set {
                FailIfFrozen();
                _login = value;
            }
        }

        [XmlAttribute(AttributeName = "name")]
        public string Name {
            get { return _name; }
            set {
                FailIfFrozen();
                _name = value;
            }
        }

        [XmlAttribute(AttributeName = "email")]
        public string Email {
            get { return _email; }
            set {
                FailIfFrozen();
                _email = value;
            }
        }

        /// <summary>
        /// With DefaultValue(false), XmlSerializer leaves out the attribute when the flag is false,
        /// and a missing attribute reads back as false.
        /// </summary>
        [XmlAttribute(AttributeName = "siteAdmin")]
        [DefaultValue(false)]
        public bool SiteAdmin {
            get { return _siteAdmin; }
            set {
                FailIfFrozen();
                _siteAdmin = value;
            }
        }

        [XmlAttribute(AttributeName = "domainGroup")]
        [DefaultValue(false)]
        public bool DomainGroup {
            get { return _domainGroup; }
            set {
                FailIfFrozen();
                _domainGroup = value;
            }
        }

        public override void Accept(ISPPDeploymentElementVisitor visitor, object context) {
            visitor.Visit(this, context);
        }
    }

    [Serializable]
    public class BRIRERELUserElementCollection : DeploymentElementCollection<BRIRERELUserElement> {
        /// <summary>
        /// Index of the members by IntId. When two members share an id, only the first one indexed
        /// is kept.
        /// </summary>
        private readonly IDictionary<Int32, BRIRERELUserElement> _userByIdMap = new Dictionary<Int32, BRIRERELUserElement>();

        /// <summary>
        /// Both constructors wire the same handlers, so the index follows list changes whichever
        /// constructor built the collection.
        /// </summary>
        internal BRIRERELUserElementCollection() {
            OnAfterRemove += OnMemberDelete;
            OnAfterAdd += OnMemberAdded;
            OnAfterClear += OnClear;
        }

        internal BRIRERELUserElementCollection(BRIRERELSiteElement site) : base(site) {
            OnAfterRemove += OnMemberDelete;
            OnAfterAdd += OnMemberAdded;
            OnAfterClear += OnClear;
        }

        /// <summary>
        /// Whether a user with the id is in the collection.
        /// </summary>
        public bool Contains(int userId) {
            return GetByID(userId) != null;
        }

        /// <summary>
        /// The user with the id, or null.
        /// </summary>
        public BRIRERELUserElement GetByID(int userId) {
            BRIRERELUserElement user;

            // An empty index is rebuilt from the list in order, so members that are present
            // without having raised OnAfterAdd can still be found. For an empty collection this
            // scan runs on every call and finds nothing.
            if (_userByIdMap.Count == 0) {
                for (int i = 0; i < Count; i++) {
                    BRIRERELUserElement userElement = this[i];
                    if (!_userByIdMap.ContainsKey(userElement.IntId)) {
                        _userByIdMap.Add(userElement.IntId, userElement);
                    }
                }
            }

            // TryGetValue leaves user null when the id is missing, which Contains turns into
            // false.
            _userByIdMap.TryGetValue(userId, out user);

            return user;
        }

        private void OnMemberAdded(object sender, CollectionChangedEventArgs<BRIRERELUserElement> e) {
            // Example: adding two users with id 5 indexes only the first, so GetByID(5) keeps
            // returning that first user.
            if (e.Item != null && !_userByIdMap.ContainsKey(e.Item.IntId)) {
                _userByIdMap.Add(e.Item.IntId, e.Item);
            }
        }

        private void OnMemberDelete(object sender, CollectionChangedEventArgs<BRIRERELUserElement> e) {
            if (e.Item != null) {
                _userByIdMap.Remove(e.Item.IntId);
            }
        }

        /// <summary>
        /// Once cleared, the index is empty, so the next GetByID rebuilds it from whatever the list
        /// then holds.
        /// </summary>
        private void OnClear(object sender, CollectionChangedEventArgs<BRIRERELUserElement> e) {
            _userByIdMap.Clear();
        }
    }
}
