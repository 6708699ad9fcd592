/*
 * Wraps a single string as a deployment element, written as the text content of a String element.
 * The setter runs FailIfFrozen before storing, and Accept dispatches to the visitor's string
 * overload.
 */
using System.Xml.Serialization;

namespace AldaTec.Platform.Deployment.Model
{
    [System.Serializable]
    [XmlRoot( "String", Namespace = "http://www.deployment-schema.example/platform/deployment", IsNullable = false )]
    public class BRIRERELStringElement : BRIRERELDeploymentElement
    {
        private string _value;

        public BRIRERELStringElement() {}

        public BRIRERELStringElement( string value )
        {
            _value = value;
        }

        /// <summary>
        /// The copy keeps the source's ElementId and its value.
        /// </summary>
        internal BRIRERELStringElement( BRIRERELStringElement source )
            : base( source.ElementId )
        {
            _value = source._value;
        }

        /// <summary>
        /// Serialized as element text rather than as an attribute or child element.
        /// </summary>
        [XmlText]
        public string Value
        {
            get { return _value; }
            set
            {
                FailIfFrozen();
                _value = value;
            }
        }

        public override void Accept( ISPPDeploymentElementVisitor visitor, object context )
        {
            visitor.Visit( this, context );
        }
    }
}
