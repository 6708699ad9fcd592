namespace AldaTec.Platform.Deployment.Model
{
    using System;
    using System.Xml.Serialization;
    using AldaTec.Platform.Configuration;

    #region class BRIRERELDeploymentElementCopyOptions

	/// <summary>
	/// Provides configuration options for the <see cref="M:BRIRERELDeploymentElement.CopyTo(...)"/> deployment
	/// operation.
	/// </summary>
	/// <remarks>
	/// <para>
	/// By default, all known deployment elements (see <see cref="P:BRIRERELDeploymentElementCopyOptions.IncludeElements"/>) 
	/// are copied, and the copied versions of those elements keep the internal identifiers of their sources (see 
	/// <see cref="P:BRIRERELDeploymentElementCopyOptions.RenewInternalIds"/>).
	/// </para>
	/// <para>
	/// Most of the properties (i.e. all except <see cref="P:BRIRERELDeploymentElementCopyOptions.Mappings"/>) 
	/// of this class are read/write as long as the instance is not frozen. You can change the settings of 
	/// the class to enable certain functionalities for the deployment operation. The descriptions of the 
	/// properties provide information on what they do and what values they allow.
	/// </para>
	/// <para>
	/// The value type of <see cref="P:BRIRERELDeploymentElementCopyOptions.IncludeElements"/> is a flag enumeration, 
	/// i.e. you can use any combination of its values together. Typically, you take the default value
	/// (see above) and determine the ones you want to exclude. Use the &quot;Without&quot; methods that the 
	/// flag enumeration provides to create a final bit mask for the different deployment elements.
	/// </para>
	/// <para>
	/// To change the internal identifiers of some site assets or site content that you copy only partially 
	/// (i.e. as a subset), it may be required to remap references to other site assets or site content. 
	/// This can be accomplished by using <see cref="P:BRIRERELDeploymentElementCopyOptions.Mappings"/>, which 
	/// is based on a collection of key-value-pairs of type <see cref="BRIRERELUrlMapping"/>. 
	/// </para>
	/// <para>
	/// Usually, the source URLs to map should be relative to their respective sites, while the destinations 
	/// can be either relative or absolute to the destination site. However, there is one exception to this 
	/// rule: Mappings for library and list fields of type text that contain URLs go against absolute URLs
	/// both in source and destination and are case-sensitive.
	/// </para>
	/// </remarks>
	/// <seealso cref="M:BRIRERELDeploymentElement.CopyTo(BRIRERELDeploymentElement,BRIRERELDeploymentElement,BRIRERELDeploymentElementCopyOptions,object)"/>
	public sealed class BRIRERELDeploymentElementCopyOptions : ConfigurationElement
    {
		#region member variables

		/// <summary>
		/// Defaults: identifiers are kept, and every element type in the mask is copied.
		/// </summary>
		private bool renewInternalIds = false;
		private BRIRERELDeploymentElements includeElements = BRIRERELDeploymentElements.FullMask;
		/// <summary>
		/// Created lazily by the Mappings getter. After freezing it is null unless it holds at
		/// least one mapping.
		/// </summary>
		private BRIRERELUrlMappingCollection mappings = null;

		#endregion

		#region constructor

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public BRIRERELDeploymentElementCopyOptions()
        {			
        }

		#endregion
		
		#region properties

        /// <summary>
        /// Indicates whether the internal identifiers of site assets and site content should be renewed.
        /// </summary>
        /// <value>
        /// If the value of this property is <b>true</b>, a fresh internal identifier in the target is assigned 
        /// to the site assets and site content that are copied to the target context. By default, the value is
        /// <b>false</b>, and the copied site assets and site content will be assigned the internal identifiers 
        /// of their sources. Note that this may behave in an unexpected way if there are pre-existing elements 
        /// with the same identifier in the deployment target.
        /// </value>
        [XmlElement(ElementName = "RenewInternalIds")]
        public bool RenewInternalIds
        {
            get { return renewInternalIds; }
            set
            {
                // The frozen check runs before the assignment, so a frozen instance keeps its old
                // value when this throws.
                FailIfFrozen();

                renewInternalIds = value;
            }
        }

        /// <summary>
        /// Identifies the types of site assets and site content that are copied during the current 
        /// deployment operation.
        /// </summary>
        /// <value>
        /// By default, all known types of site assets and site content are copied to the target context.
        /// The value that will be assigned to this property is a flag enumeration that determines exactly
        /// what to copy to the target context.
        /// </value>
        [XmlElement(ElementName = "IncludeElements")]
        public BRIRERELDeploymentElements IncludeElements
        {
            get { return includeElements; }
            set
            {
                // Same frozen check as RenewInternalIds. Any combination of flags is accepted,
                // including none.
                FailIfFrozen();

                includeElements = value;
            }
        }

        /// <summary>
        /// Gets a collection of key-value-pairs as deployment mappings.
        /// </summary>
        /// <value>
        /// When the source site assets and site content refer to each other via their internal identifiers,
        /// it may be required to remap these references based on the identifiers it them that change 
        /// between source and target contexts. This property returns a collection of custom key-value-pairs
        /// that can be used for remapping references between site assets and site content. 
        /// </value>
        [XmlArray(ElementName = "Mappings")]
        [XmlArrayItem(ElementName = "Mapping")]
        public BRIRERELUrlMappingCollection Mappings
        {
            // There is no setter, so XmlSerializer fills this collection through the getter. The
            // lazy creation is what lets deserialization add items.
            get
            {
                // Once the instance is frozen, no collection is created here. If there were no
                // mappings before freezing, this returns null, so callers should check HasMappings
                // first.
                if (this.mappings == null && !IsFrozen)
                {
                    // The collection gets this instance as its owner.
                    this.mappings = new BRIRERELUrlMappingCollection(this);
                }
                return this.mappings;
            }
        }

        /// <summary>
        /// Gets a value that indicates whether the current <see cref="BRIRERELDeploymentElementCopyOptions"/> 
        /// instance has any deployment mappings.
        /// </summary>
        /// <value>
        /// If there is at least one element in <see cref="P:BRIRERELDeploymentElementCopyOptions.Mappings"/>,
        /// the value of this property will be <b>true</b>, otherwise <b>false</b>.
        /// </value>
        public bool HasMappings
        {
            // Reads the field rather than the property, so asking does not allocate an empty
            // collection.
            get { return (null != this.mappings && this.mappings.Count > 0); }
        }

		#endregion

		#region public/protected instance methods

		/// <summary>
		/// Called when the object is being frozen.
		/// </summary>
		/// <remarks>
		/// Freezing an instance of this class also indirectly freezes the <see cref="P:BRIRERELDeploymentElementCopyOptions.Mappings"/> 
		/// collection.
		/// </remarks>
		protected override void OnFreeze()
        {
            // A non-empty collection is frozen along with this instance. An empty one is dropped,
            // so Mappings then returns null rather than an empty collection that could be changed.
            if (HasMappings) this.mappings.Freeze();
            else this.mappings = null;
        }

		#endregion
	}

	#endregion
}
