/*
 * Holds one role definition as an XML-serializable deployment element: its id, order, type, name,
 * description and permission mask. An instance is filled in one of three ways: by XmlSerializer
 * through the public setters, by copying another element, or by reading a live SPRoleDefinition.
 * Every setter runs FailIfFrozen before storing its value. Accept hands the element to the visitor
 * overload for this type.
 */
using System.Xml.Serialization;
using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment.Model
{
    [System.Serializable]
    [XmlRoot( "RoleDefinition", Namespace = "http://www.deployment-schema.example/platform/deployment", IsNullable = false )]
    public class BRIRERELRoleDefinitionElement : BRIRERELDeploymentElement
    {
        private int _id;
        private int _order;
        private string _type;
        private string _name;
        private string _description;
        private long _permissions;

        public BRIRERELRoleDefinitionElement() {}

        /// <summary>
        /// Passes the source's ElementId to the base constructor, so the copy carries the same
        /// element id, then copies all six fields one by one.
        /// </summary>
        internal BRIRERELRoleDefinitionElement( BRIRERELRoleDefinitionElement source ) : base( source.ElementId )
        {
            if ( source == null ) { throw new System.ArgumentNullException( "source" ); }

            _id = source._id;
            _order = source._order;
            _type = source._type;
            _name = source._name;
            _description = source._description;
            _permissions = source._permissions;
        }

        internal BRIRERELRoleDefinitionElement( SPRoleDefinition source )
        {
            if ( source == null ) { throw new System.ArgumentNullException( "source" ); }

            _id = source.Id;
            _order = source.Order;
            // The role type enum is stored by its name, so the "type" attribute holds text such as
            // the member name rather than a number.
            _type = source.Type.ToString();
            _name = source.Name;
            _description = source.Description;
            // BasePermissions is a flags value; casting it to long keeps the full 64-bit mask in
            // the Permissions element.
            _permissions = (long) source.BasePermissions;
        }

        /// <summary>
        /// Serialized as the "id" attribute; this is the SharePoint role id, separate from the
        /// ElementId passed to the base class.
        /// </summary>
        [XmlAttribute( AttributeName = "id" )]
        public int IntId
        {
            get { return _id; }
            set
            {
                FailIfFrozen();
                _id = value;
            }
        }

        [XmlAttribute( AttributeName = "order" )]
        public int Order
        {
            get { return _order; }
            set
            {
                FailIfFrozen();
                _order = value;
            }
        }

        [XmlAttribute( AttributeName = "type" )]
        public string Type
        {
            get { return _type; }
            set
            {
                FailIfFrozen();
                _type = value;
            }
        }

        [XmlElement( ElementName = "Name" )]
        public string Name
        {
            get { return _name; }
            set
            {
                FailIfFrozen();
                _name = value;
            }
        }

        [XmlElement( ElementName = "Description" )]
        public string Description
        {
            get { return _description; }
            set
            {
                FailIfFrozen();
                _description = value;
            }
        }

        [XmlElement( ElementName = "Permissions" )]
        public long Permissions
        {
            get { return _permissions; }
            set
            {
                FailIfFrozen();
                _permissions = value;
            }
        }

        /// <summary>
        /// Double dispatch: the compile-time type of this picks the role-definition overload of
        /// Visit.
        /// </summary>
        public override void Accept( ISPPDeploymentElementVisitor visitor, object context )
        {
            visitor.Visit( this, context );
        }
    }
}
