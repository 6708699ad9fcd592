using System.Xml;

namespace AldaTec.ComponentModel
{
	/// <summary>
	/// Common interface to OME objects.
	/// </summary>
	public interface IElement
	{
		/// <summary>
		/// Gets the element parent of the object (or <c>null</c> if the object is a parent).
		/// </summary>
		IElement ParentElement { get; }

		/// <summary>
		/// Indicates if the element has been frozen (i.e. is immutable), or not.
		/// </summary>
		bool IsFrozen { get; }
		/// <summary>
		/// Indicates if the element content has been modified since (<c>true</c>) or not (<c>false</c>).
		/// </summary>
		bool IsDirty { get; }
		/// <summary>
		/// Indicates whether the objects is valid, or not.
		/// </summary>
		bool IsValid { get; }
		/// <summary>
		/// Validates the object.
		/// </summary>
		void Validate();
		/// <summary>
		/// Freezes the object.
		/// </summary>
		void Freeze();
		/// <summary>
		/// Creates a copy of the element.
		/// </summary>
		IElement Copy();

		/// <summary>
		/// Gets the element content as an Xml string.
		/// </summary>
		string GetXml();
		/// <summary>
		/// Gets the element content as an Xml string with or without formatting.
		/// </summary>
		/// <param name="formatted">Indicates if the Xml string content should be formatted.</param>
		string GetXml(bool formatted);
	}
}
