namespace AldaTec.Platform.Deployment.Model
{
	using System;
	using System.Xml;
	using System.Xml.Serialization;
	using AldaTec.Diagnostics;
	using Microsoft.SharePoint;
	using Microsoft.SharePoint.Administration;

	/// <summary>
	/// Defines a SharePoint feature.
	/// </summary>
	/// <seealso cref="BRIRERELDeploymentFeatures"/>
    [Serializable]
    [XmlRoot("Feature", Namespace = "http://www.deployment-vendor.example/platform/deployment", IsNullable = false)]
    public class BRIRERELFeatureElement : BRIRERELDeploymentElement
    {
		#region member variables

		/// <summary>
		/// Identifies the feature definition, not this deployment element. It is still serialized
		/// under the "id" attribute.
		/// </summary>
		private Guid _definitionId;

		#endregion

		#region constructor

		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		public BRIRERELFeatureElement()
		{
		}

		/// <summary>
		/// Creates a new instance of this class for a blueprint feature.
		/// </summary>
        /// <param name="definitionId">Specification of the SharePoint feature.</param>
		public BRIRERELFeatureElement(Guid definitionId)
		{
			_definitionId = definitionId;
		}

        internal BRIRERELFeatureElement(BRIRERELFeatureElement source)
            : base(source.ElementId)
        {
            if (source == null) throw new ArgumentNullException("source");
            
            // The copy keeps the source's element id as well as its definition id.
            _definitionId = source.DefinitionId;
        }

		#endregion

		#region properties

		/// <summary>
		/// Gets or sets the identifier of the current feature.
		/// </summary>
        [XmlAttribute(AttributeName = "id")]
		public Guid DefinitionId
		{
			get { return _definitionId; }
			set
			{
                FailIfFrozen();
				
				_definitionId = value;
			}
		}

		#endregion

		#region ISPPDeploymentElementVisitor members

        public override void Accept(ISPPDeploymentElementVisitor visitor, object context)
		{
            // Resolves to the BRIRERELFeatureElement overload of the visitor.
            visitor.Visit(this, context);
        }
            
		#endregion
    }
}
