/*
 * Models a SharePoint site group as an XML-serializable deployment element: id, name, description,
 * an owner id with a flag saying whether it is a user or a group, membership settings, and a
 * lazily built member collection. It is filled from an SPGroup, copied from another group element,
 * or created empty or from an id and name. Setters call FailIfFrozen, and OnFreeze freezes a
 * non-empty member list or drops an empty one. The collection keeps a dictionary from group id to
 * element that its add, remove and clear handlers keep in step, rebuilds it on demand in GetByID,
 * and also offers a case-insensitive lookup by name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using AldaTec.Collections.Generic;

namespace AldaTec.Platform.Deployment.Model {
    [Serializable]
    [XmlRoot(Namespace = "http://www.aldatec.com/platform/deployment", ElementName = "Group",
        IsNullable = false)]
    public class BRIRERELGroupElement : BRIRERELDeploymentElement {
        private int _id;
        private string _name;
        private string _description;
        private int _owner;
        private bool _ownerIsUser;
        private bool _allowMembersEditMembership;
        private bool _allowRequestToJoinLeave;
        private bool _autoAcceptRequestToJoinLeave;
        private bool _onlyAllowMembersViewMembership;
        private string _requestToJoinLeaveEmail;
        private BRIRERELMemberElementCollection _members;

        public BRIRERELGroupElement() {}

        public BRIRERELGroupElement(int id, string name) {
            _id = id;
            _name = name;
        }

        /// <summary>
        /// The base call reads source.ElementId before the null check runs. Members are not copied,
        /// so the copy starts with no members.
        /// </summary>
        internal BRIRERELGroupElement(BRIRERELGroupElement source) : base(source.ElementId) {
            if (source == null) {
                throw new ArgumentNullException("source");
            }

            _id = source.IntId;
            _name = source._name;
            _description = source._description;
            _owner = source._owner;
            _ownerIsUser = source._ownerIsUser;
            _allowMembersEditMembership = source._allowMembersEditMembership;
            _allowRequestToJoinLeave = source._allowRequestToJoinLeave;
            _autoAcceptRequestToJoinLeave = source._autoAcceptRequestToJoinLeave;
            _onlyAllowMembersViewMembership = source._onlyAllowMembersViewMembership;
            _requestToJoinLeaveEmail = source._requestToJoinLeaveEmail;
        }

        public BRIRERELGroupElement(SPGroup group) {
            if (group == null) {
                throw new ArgumentNullException("group");
            }

            _id = group.ID;
            _name = group.Name;
            _description = group.Description;

            // Any owner that is not an SPUser is cast to SPGroup; OwnerIsUser records which kind
            // the stored Owner id refers to.
            SPUser user = group.Owner as SPUser;
            if (user != null) {
                _owner = user.ID;
                _ownerIsUser = true;
            } else {
                SPGroup groupOwner = (SPGroup)group.Owner;
                _owner = groupOwner.ID;
                _ownerIsUser = false;
            }

            _allowMembersEditMembership = group.AllowMembersEditMembership;
            _allowRequestToJoinLeave = group.AllowRequestToJoinLeave;
            _autoAcceptRequestToJoinLeave = group.AutoAcceptRequestToJoinLeave;
            _onlyAllowMembersViewMembership = group.OnlyAllowMembersViewMembership;
            _requestToJoinLeaveEmail = group.RequestToJoinLeaveEmailSetting;
        }

        [XmlIgnore]
        public BRIRERELSiteElement ParentSite {
            // Assumes the group sits in a BRIRERELGroupElementCollection owned by a site. A detached
            // group fails here.
            get { return (BRIRERELSiteElement)((BRIRERELGroupElementCollection)ParentElement).ParentElement; }
        }

        /// <summary>
        /// The collection's id map is keyed by the id at the time the group was added, so changing
        /// IntId afterwards leaves GetByID finding the group under its old id.
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public int IntId {
            get { return _id; }
            set {
                FailIfFrozen();
                _id = value;
            }
        }


        [XmlAttribute(AttributeName = "owner")]
        public int Owner {
            get { return _owner; }
            set {
                FailIfFrozen();
                _owner = value;
            }
        }


        [XmlAttribute(AttributeName = "ownerIsUser")]
        public bool OwnerIsUser {
            get { return _ownerIsUser; }
            set {
                FailIfFrozen();
                _ownerIsUser = value;
            }
        }

        [XmlElement(ElementName = "Name")]
        public string Name {
            get { return _name; }
            set {
                FailIfFrozen();
                _name = value;
            }
        }


        [XmlElement(ElementName = "Description")]
        public string Description {
            get { return _description; }
            set {
                FailIfFrozen();
                _description = value;
            }
        }

        [XmlAttribute(AttributeName = "allowMembersEditMembership")]
        [DefaultValue(false)]
        public bool AllowMembersEditMembership {
            get { return _allowMembersEditMembership; }
            set {
                FailIfFrozen();
                _allowMembersEditMembership = value;
            }
        }


        [XmlAttribute(AttributeName = "allowRequestToJoinLeave")]
        [DefaultValue(false)]
        public bool AllowRequestToJoinLeave {
            get { return _allowRequestToJoinLeave; }
            set {
                FailIfFrozen();
                _allowRequestToJoinLeave = value;
            }
        }


        [XmlAttribute(AttributeName = "autoAcceptRequestToJoinLeave")]
        [DefaultValue(false)]
        public bool AutoAcceptRequestToJoinLeave {
            get { return _autoAcceptRequestToJoinLeave; }
            set {
                FailIfFrozen();
                _autoAcceptRequestToJoinLeave = value;
            }
        }

        [XmlAttribute(AttributeName = "onlyAllowMembersViewMembership")]
        [DefaultValue(false)]
        public bool OnlyAllowMembersViewMembership {
            get { return _onlyAllowMembersViewMembership; }
            set {
                FailIfFrozen();
                _onlyAllowMembersViewMembership = value;
            }
        }


        [XmlElement(ElementName = "RequestToJoinLeaveEmail")]
        public string RequestToJoinLeaveEmail {
            get { return _requestToJoinLeaveEmail; }
            set {
                FailIfFrozen();
                _requestToJoinLeaveEmail = value;
            }
        }

        [XmlArray(ElementName = "Members")]
        [XmlArrayItem(ElementName = "Member")]
        public BRIRERELMemberElementCollection Members {
            get {
                // Once frozen with no members this stays null instead of creating a collection.
                if (_members == null && !IsFrozen) {
                    _members = new BRIRERELMemberElementCollection(this);
                }
                return _members;
            }
        }

        /// <summary>
        /// Being get-only, this is not written by XmlSerializer even without XmlIgnore.
        /// </summary>
        public bool HasMembers {
            get { return _members != null && _members.Count > 0; }
        }

        protected override void OnFreeze() {
            if (HasMembers) {
                _members.Freeze();
            } else {
                // Dropping an empty collection means no empty Members element is serialized.
                _members = null;
            }
        }

        public override void Accept(ISPPDeploymentElementVisitor visitor, object context) {
            visitor.Visit(this, context);
        }
    }

    [Serializable]
    public class BRIRERELGroupElementCollection : DeploymentElementCollection<BRIRERELGroupElement> {
        /// <summary>
        /// Maps IntId to the element so GetByID and Contains avoid scanning the list.
        /// </summary>
        private readonly IDictionary<Int32, BRIRERELGroupElement> _groupByIdMap = new Dictionary<Int32, BRIRERELGroupElement>();

        /// <summary>
        /// Both constructors attach the same three handlers so the map follows every add, remove
        /// and clear on the list.
        /// </summary>
        internal BRIRERELGroupElementCollection() {
            OnAfterRemove += OnMemberDelete;
            OnAfterAdd += OnMemberAdded;
            OnAfterClear += OnClear;
        }

        internal BRIRERELGroupElementCollection(BRIRERELSiteElement web) : base(web) {
            OnAfterRemove += OnMemberDelete;
            OnAfterAdd += OnMemberAdded;
            OnAfterClear += OnClear;
        }

        /// <summary>
        /// Reads only the map and does not rebuild it the way GetByID does.
        /// </summary>
        public bool Contains(int groupId) {
            return _groupByIdMap.ContainsKey(groupId);
        }

        public BRIRERELGroupElement this[string name] {
            get {
                // Linear scan with an ordinal, case-insensitive match; the first match wins, and
                // each scanned group needs a non-null Name because Equals is called on it.
                for (int i = Count, j = 0; j < i; j++) {
                    BRIRERELGroupElement group = this[j];
                    if (group.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) {
                        return group;
                    }
                }
                return null;
            }
        }

        public BRIRERELGroupElement GetByID(int groupId) {
            BRIRERELGroupElement group;

            // An empty map is refilled from the list, keeping the first element for each repeated
            // id; for groups with ids 5, 7, 5 the map becomes {5: first, 7}. A non-empty map is
            // used as is.
            if (_groupByIdMap.Count == 0) {
                for (int i = 0; i < Count; i++) {
                    BRIRERELGroupElement groupElement = this[i];
                    if (!_groupByIdMap.ContainsKey(groupElement.IntId)) {
                        _groupByIdMap.Add(groupElement.IntId, groupElement);
                    }
                }
            }

            // TryGetValue leaves group null when the id is absent, so the method returns null.
            _groupByIdMap.TryGetValue(groupId, out group);

            return group;
        }

        private void OnMemberAdded(object sender, CollectionChangedEventArgs<BRIRERELGroupElement> e) {
            if (e.Item != null) {
                // Dictionary.Add throws ArgumentException if the id is already in the map, so
                // adding a second group with the same id fails here.
                _groupByIdMap.Add(e.Item.IntId, e.Item);
            }
        }

        private void OnMemberDelete(object sender, CollectionChangedEventArgs<BRIRERELGroupElement> e) {
            if (e.Item != null) {
                // Removes by id; an id that is not in the map is ignored.
                _groupByIdMap.Remove(e.Item.IntId);
            }
        }

        private void OnClear(object sender, CollectionChangedEventArgs<BRIRERELGroupElement> e) {
            // Clears the map along with the list so stale ids do not survive.
            _groupByIdMap.Clear();
        }
    }
}
