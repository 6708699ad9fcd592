namespace AldaTec.Platform.Deployment.Model {
    using System;
    using System.Xml.Serialization;
    using Microsoft.SharePoint;

    #region -- Types ------------------------------------------------------------

	/// <summary>
	/// Represents a reference to a field.
	/// </summary>
[Serializable]
[XmlRoot("FieldRef", Namespace = "http://www.deployment-schema.example/platform/deployment", IsNullable = false)]
public class BRIRERELFieldRefElement : BRIRERELDeploymentElement {
		#region -- Fields -------------------------------------------------------

		private Guid _fieldId;
		private string _name;

		#endregion -- Fields ----------------------------------------------------

		#region -- Constructors -------------------------------------------------

		/// <summary>
		/// Creates an <see cref="BRIRERELFieldRefElement"/> object.
		/// </summary>
		public BRIRERELFieldRefElement() {}

		/// <summary>
		/// Creates an <see cref="BRIRERELFieldRefElement"/> object and sets some properties.
		/// </summary>
		/// <param name="fieldId">The ID of a referenced field.</param>
		/// <param name="name">The name of a referenced field.</param>
		public BRIRERELFieldRefElement(Guid fieldId, string name) {
			_fieldId = fieldId;
			_name = name;
		}

		/// <summary>
		/// The copy keeps the source's ElementId, so it stands for the same element as the source.
		/// </summary>
		internal BRIRERELFieldRefElement(BRIRERELFieldRefElement source): base(source.ElementId) {
			_fieldId = source._fieldId;
			_name = source._name;
		}

		/// <summary>
		/// Built from a content type's field link. Only the field ID and name are taken, and
		/// ElementId is left at its default.
		/// </summary>
		internal BRIRERELFieldRefElement(SPFieldLink source) {
			if (source == null) {
				throw new ArgumentNullException("source");
			}
			_fieldId = source.Id;
			_name = source.Name;
		}

		#endregion -- Constructors ----------------------------------------------

		#region -- Public Properties --------------------------------------------

		/// <summary>
		/// Gets or sets the unique ID of the referenced field.
		/// </summary>
		[XmlAttribute(AttributeName = "fieldId")]
		public Guid FieldId {
			get { return _fieldId; }
			set {
				// Every setter throws once the element is frozen, so set values before freezing.
				FailIfFrozen();
				_fieldId = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the referenced field.
		/// </summary>
		[XmlAttribute(AttributeName = "name")]
		public string Name {
			get { return _name; }
			set {
				FailIfFrozen();
				_name = value;
			}
		}

		#endregion -- Public Properties -----------------------------------------

		/// <summary>
		/// Double dispatch: the visitor's overload for BRIRERELFieldRefElement handles this element.
		/// </summary>
		public override void Accept(ISPPDeploymentElementVisitor visitor, object context) {
			visitor.Visit(this, context);
		}
	}

	#endregion -- Types ----------------------------------------------------------
}
