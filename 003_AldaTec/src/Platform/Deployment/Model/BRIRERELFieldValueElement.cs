namespace AldaTec.Platform.Deployment.Model {
    using System;
    using System.Xml.Serialization;

    #region -- Types ------------------------------------------------------------

	/// <summary>
	/// Represents the value of a list item's field.
	/// </summary>
[Serializable]
[XmlRoot("Field", Namespace = "http://www.deployment-schema.example/platform/deployment", IsNullable = false)]
public class BRIRERELFieldValueElement: BRIRERELPropertyElement {
		#region -- Fields -------------------------------------------------------

		private string _content;

		#endregion -- Fields ----------------------------------------------------

		#region -- Constructors -------------------------------------------------

		/// <summary>
		/// Creates a default <see cref="BRIRERELFieldValueElement"/> object.
		/// </summary>
		public BRIRERELFieldValueElement() {}

		/// <summary>
		/// Creates an <see cref="BRIRERELFieldValueElement"/> object and sets the field ID.
		/// </summary>
		/// <param name="fieldId">The ID of a field this element represents.</param>
		public BRIRERELFieldValueElement(Guid fieldId) {
			// The field ID doubles as the element ID. FieldId reads and writes ElementId and has
			// no storage of its own.
			ElementId = fieldId;
		}

		/// <summary>
		/// Creates an <see cref="BRIRERELFieldValueElement"/> object and sets some properties.
		/// </summary>
		/// <param name="fieldId">The ID of a field this element represents.</param>
		/// <param name="name">The name of the field this element represents.</param>
		/// <param name="value">The value of the field this element represents.</param>
		public BRIRERELFieldValueElement(Guid fieldId, string name, object value): base(name, value) {
			ElementId = fieldId;
		}

		/// <summary>
		/// Content is the only state this class adds, so it is the only field copied here.
		/// </summary>
		internal BRIRERELFieldValueElement(BRIRERELFieldValueElement source): base(source) {
			_content = source._content;
		}

		#endregion -- Constructors ----------------------------------------------

		#region -- Public Properties --------------------------------------------

		/// <summary>
		/// Gets or sets the ID of a field this element represents.
		/// </summary>
		[XmlAttribute(AttributeName = "fieldId")]
		public Guid FieldId {
			// This is an alias of ElementId, so changing it also changes the element's identity.
			get { return ElementId; } 
			set {
				FailIfFrozen();
				ElementId = value;
			}
		}

		/// <summary>
		/// Gets or sets the content of the field this element represents.
		/// </summary>
		[XmlAttribute(AttributeName = "content")]
		public string Content {
			get { return _content; }
			set {
				// Content and Value are independent, and setting one does not clear the other.
				// HasValue is true if either one is non-null, including an empty string.
				FailIfFrozen();
				_content = value;
			}
		}

		/// <summary>
		/// Gets a value indicating if the element has a value (either <see cref="Value"/> or <see cref="Content"/> is not <c>null</c>).
		/// </summary>
		public bool HasValue => Value != null || Content != null;

		#endregion -- Public Properties -----------------------------------------

		/// <summary>
		/// Double dispatch to the visitor's overload for BRIRERELFieldValueElement.
		/// </summary>
		public override void Accept(ISPPDeploymentElementVisitor visitor, object context) {
			visitor.Visit(this, context);
		}
	}

	#endregion -- Types ----------------------------------------------------------
}
