namespace AldaTec.Platform.Deployment.Model 
{
	using System;
	using System.Xml.Serialization;
	using AldaTec.ComponentModel;
	using Microsoft.SharePoint;

	/// <summary>
	/// Defines a document template to be associated with a SharePoint content type.
	/// </summary>
    [Serializable]
    [XmlRoot("DocumentTemplate", Namespace = "http://www.deployment-vendor.example/platform/deployment", IsNullable = false)]
    public class BRIRERELDocumentTemplateElement : BRIRERELDeploymentElement
    {
        #region member variables

        private string _url;
        private string _contentFile;

        #endregion

        #region constructor

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
		public BRIRERELDocumentTemplateElement() { }

        /// <summary>
        /// Creates a new instance of this class that is located under the specified parent element.
        /// </summary>
        /// <param name="parent">
		/// Specification of the element that contains the current <see cref="BRIRERELDocumentTemplateElement"/>
		/// instance.
		/// </param>
		public BRIRERELDocumentTemplateElement(BRIRERELContentTypeElement parent)
            : base(parent)
        { }

        /// <summary>
        /// Creates a new instance of this class for the specified document template URL.
        /// </summary>
        /// <param name="url">Application-relative URL of the document template to represent.</param>
		public BRIRERELDocumentTemplateElement(string url)
        {
            // This constructor sets only the URL and gives no parent. The element is not placed
            // under a content type by it.
            _url = url;
        }

        #endregion

        #region properties

        /// <summary>
        /// Acts as an alias for the <see cref="P:BRIRERELDeploymentElement.ElementId"/> property.
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public Guid Id
        {
            get { return this.ElementId; }
            // Writes go directly to ElementId. The value is serialized as the "id" attribute.
            set { this.ElementId = value; }
        }

        /// <summary>
        /// Gets or sets the application-relative URL of the document template that defines the default 
        /// template to use when creating new files of the current content type.
        /// </summary>
        [XmlAttribute(AttributeName = "url")]
        public string Url
		{
			get { return _url; }
			set 
			{
                // Throws on a frozen element before the URL changes.
                FailIfFrozen();	
				
				_url = value;
			}
        }

        /// <summary>
        /// Gets or sets the current path in the deployment package.
        /// </summary>
        /// <remarks>
        /// The path is relative to the current deployment manifest.
        /// <p>The content file is only required for export, when the document itself is not in the deployment package.</p>
        /// </remarks>
        [XmlAttribute(AttributeName = "contentFile")]
        public string ContentFile
        {
            // The path is relative to the manifest, not to the site. It can stay null when the
            // document itself is in the package.
            get { return _contentFile; }
            set
            {
                FailIfFrozen();

                _contentFile = value;
            }
        }

        #endregion

        #region ISPPDeploymentElementVisitor members

        public override void Accept(ISPPDeploymentElementVisitor visitor, object context)
		{
            // Calling with this typed as BRIRERELDocumentTemplateElement selects the matching overload.
            // Every element type needs this override for dispatch to reach the right Visit.
            visitor.Visit(this, context);
        }

        #endregion
    }
}
