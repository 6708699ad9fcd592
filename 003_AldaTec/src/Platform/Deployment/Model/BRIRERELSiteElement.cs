/*
 * Models a site collection for deployment. The owner and secondary contact user ids and a
 * dependency flag are stored as XML attributes. Features, webs, users, groups and audit settings
 * are child parts. Each child collection is created on first read while the site is unfrozen and
 * is bound to this site. After OnFreeze, empty collections are null and the rest are frozen. An
 * instance is built by XmlSerializer, by copying another site, or by reading a live SPSite.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using AldaTec.Platform;

namespace AldaTec.Platform.Deployment.Model
{
    [System.Serializable]
    [XmlRoot( "Site", Namespace = "http://www.deployment-schema.example/platform/deployment", IsNullable = false )]
    public class BRIRERELSiteElement : BRIRERELAddressableElement
    {
        /// <summary>
        /// Zero means no user id was recorded; with DefaultValue(0), XmlSerializer leaves the
        /// attribute out when it is zero.
        /// </summary>
        private int _owner;
        private int _secondaryContact;
        private bool _dependency;

        private BRIRERELFeatureElementCollection _features;
        private BRIRERELWebElementCollection _webs;
        private BRIRERELUserElementCollection _users;
        private BRIRERELGroupElementCollection _groups;
        private BRIRERELAuditSettingsElement _auditSettings;

        public BRIRERELSiteElement() {}

        public BRIRERELSiteElement( string url ) : base( url ) {}

        /// <summary>
        /// Only the three scalar fields are copied here; the copy's collections and audit settings
        /// start unset and are created empty by their getters.
        /// </summary>
        internal BRIRERELSiteElement( BRIRERELSiteElement source ) : base( source )
        {
            if ( source == null ) { throw new System.ArgumentNullException( "source" ); }

            _owner = source._owner;
            _secondaryContact = source._secondaryContact;
            _dependency = source._dependency;
        }

        /// <summary>
        /// The base constructor receives the site's id and server-relative URL.
        /// </summary>
        internal BRIRERELSiteElement( SPSite site ) : base( site.ID, site.ServerRelativeUrl )
        {
            if ( site == null ) { throw new System.ArgumentNullException( "site" ); }

            // Reading Owner can throw for lack of rights or a SharePoint error; either one is
            // swallowed and _owner stays 0.
            try
            {
                SPUser owner = site.Owner;
                if ( owner != null )
                {
                    _owner = owner.ID;
                }
            }
            catch ( System.UnauthorizedAccessException ) {}
            catch ( SPException ) {}

            // Guarded separately, so a failure reading the owner does not stop the secondary
            // contact from being read.
            try
            {
                SPUser secondaryContact = site.SecondaryContact;
                if ( secondaryContact != null )
                {
                    _secondaryContact = secondaryContact.ID;
                }
            }
            catch ( System.UnauthorizedAccessException ) {}
            catch ( SPException ) {}
        }

        [XmlAttribute( AttributeName = "owner" )]
        [DefaultValue( 0 )]
        public int Owner
        {
            get { return _owner; }
            set
            {
                FailIfFrozen();
                _owner = value;
            }
        }

        [XmlAttribute( AttributeName = "secondaryContact" )]
        [DefaultValue( 0 )]
        public int SecondaryContact
        {
            get { return _secondaryContact; }
            set
            {
                FailIfFrozen();
                _secondaryContact = value;
            }
        }

        [XmlAttribute( AttributeName = "dependency" )]
        [DefaultValue( false )]
        public bool IsDependency
        {
            get { return _dependency; }
            set
            {
                FailIfFrozen();
                _dependency = value;
            }
        }

        [XmlArray( ElementName = "Features" )]
        [XmlArrayItem( ElementName = "Feature" )]
        public BRIRERELFeatureElementCollection Features
        {
            get
            {
                // Once the site is frozen, no collection is created, so a frozen site with no
                // features returns null here; check HasFeatures first.
                if ( _features == null && !IsFrozen )
                {
                    _features = new BRIRERELFeatureElementCollection( this );
                }
                return _features;
            }
        }

        [XmlArray( ElementName = "Webs" )]
        [XmlArrayItem( ElementName = "Web" )]
        public BRIRERELWebElementCollection Webs
        {
            get
            {
                if ( _webs == null && !IsFrozen )
                {
                    _webs = new BRIRERELWebElementCollection( this );
                }
                return _webs;
            }
        }

        [XmlArray( ElementName = "Users" )]
        [XmlArrayItem( ElementName = "User" )]
        public BRIRERELUserElementCollection Users
        {
            get
            {
                if ( _users == null && !IsFrozen )
                {
                    _users = new BRIRERELUserElementCollection( this );
                }
                return _users;
            }
        }

        [XmlArray( ElementName = "Groups" )]
        [XmlArrayItem( ElementName = "Group" )]
        public BRIRERELGroupElementCollection Groups
        {
            get
            {
                if ( _groups == null && !IsFrozen )
                {
                    _groups = new BRIRERELGroupElementCollection( this );
                }
                return _groups;
            }
        }

        [XmlElement( ElementName = "Audit" )]
        public BRIRERELAuditSettingsElement AuditSettings
        {
            get
            {
                if ( _auditSettings == null && !IsFrozen )
                {
                    // The default settings are built with a null source and bound to this site.
                    _auditSettings = new BRIRERELAuditSettingsElement( this, null );
                }
                return _auditSettings;
            }
            set
            {
                FailIfFrozen();
                // The given value is not stored; a new settings element bound to this site is
                // built from it. Assigning null therefore gives the same result as the lazy
                // default in the getter.
                _auditSettings = new BRIRERELAuditSettingsElement( this, value );
            }
        }

        /// <summary>
        /// True only when the collection exists and holds at least one item; unlike the getter, it
        /// never creates the collection.
        /// </summary>
        public bool HasFeatures
        {
            get { return _features != null && _features.Count > 0; }
        }

        public bool HasWebs
        {
            get { return _webs != null && _webs.Count > 0; }
        }

        public bool HasUsers
        {
            get { return _users != null && _users.Count > 0; }
        }

        public bool HasGroups
        {
            get { return _groups != null && _groups.Count > 0; }
        }

        /// <summary>
        /// Returns the same Url; XmlIgnore keeps this duplicate out of the XML.
        /// </summary>
        [XmlIgnore]
        public override string ServerUrl
        {
            get { return Url; }
        }

        /// <summary>
        /// Freezes children in this order: users, groups, features, webs, then audit settings. A
        /// collection that was created but left empty is dropped. For example, reading Features
        /// once and adding nothing leaves Count 0, so _features becomes null and the frozen getter
        /// then returns null.
        /// </summary>
        protected override void OnFreeze()
        {
            if ( HasUsers )
            {
                _users.Freeze();
            }
            else
            {
                _users = null;
            }

            if ( HasGroups )
            {
                _groups.Freeze();
            }
            else
            {
                _groups = null;
            }

            if ( HasFeatures )
            {
                _features.Freeze();
            }
            else
            {
                _features = null;
            }

            if ( HasWebs )
            {
                _webs.Freeze();
            }
            else
            {
                _webs = null;
            }

            // Audit settings are frozen whenever they exist, even if they are only the lazily
            // created default.
            if ( _auditSettings != null )
            {
                _auditSettings.Freeze();
            }
        }

        public override void Accept( ISPPDeploymentElementVisitor visitor, object context )
        {
            visitor.Visit( this, context );
        }
    }
}
