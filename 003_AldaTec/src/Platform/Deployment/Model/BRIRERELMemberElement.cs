using System;
using System.Xml;
using System.Xml.Serialization;

namespace AldaTec.Platform.Deployment.Model
{
    /// <summary>
    /// Represents a member of the target web/group association.
    /// </summary>
    [Serializable]
    [XmlRoot("Member", Namespace=DeploymentModel.SchemaNamespace, IsNullable=false)]
	public class BRIRERELMemberElement : BRIRERELDeploymentElement
	{
		/// <summary>
		/// A member stores only the user id. It stays 0 unless a constructor, the setter or
		/// deserialization sets it.
		/// </summary>
		private int _userId;

		/// <summary>
		/// Initializes a new instance of the <see cref="BRIRERELMemberElement"/> class.
		/// </summary>
		public BRIRERELMemberElement()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BRIRERELMemberElement"/> class.
		/// </summary>
		/// <param name="userId"></param>
		public BRIRERELMemberElement( int userId )
		{
			this._userId = userId;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BRIRERELMemberElement"/> class from a given <see cref="BRIRERELMemberElement"/>.
		/// </summary>
		/// <param name="source"></param>
		internal BRIRERELMemberElement( BRIRERELMemberElement source )
			: base( source.ElementId )
		{
			// The copy keeps the source's ElementId and user id.
			this._userId = source._userId;
		}

        /// <summary>
        /// Gets or sets the user id.
        /// </summary>        
        [XmlAttribute(AttributeName = "userId")]
		public int UserId
		{
			get
			{
				return this._userId;
			}
			set
			{
				// Throws through FailIfFrozen once the element is frozen.
				this.FailIfFrozen();
				this._userId = value;
			}
		}

		public override void Accept( ISPPDeploymentElementVisitor visitor, object context )
		{
			visitor.Visit( this, context );
		}
	}
}
