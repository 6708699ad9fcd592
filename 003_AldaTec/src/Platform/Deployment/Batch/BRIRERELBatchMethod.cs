/*
 * Base for one Method element of a batch, holding an identifier and an optional target list. Write
 * emits the Method wrapper, an optional SetList, the ID and Cmd SetVars, and then the subclass's
 * own XML through WriteMethodSpecificXml. The parameterless constructor uses a new GUID string as
 * the identifier, and the other constructor rejects a null or empty id.
 */
namespace AldaTec.Platform.Deployment.Batch
{
	using System;
	using System.Xml;

	public abstract class BRIRERELBatchMethod
	{
		#region Fields

		private readonly string _id;
		private string _list;
		#endregion

		protected BRIRERELBatchMethod()
		{
			_id = Guid.NewGuid().ToString();
		}

		protected BRIRERELBatchMethod(string id)
		{
			if (id == null)
				throw new ArgumentNullException("id");

			if (id == "")
				throw new ArgumentException();

			_id = id;
		}

		#region Properties
		public string Id
		{
			get { return _id; }
		}

		public string List
		{
			get { return _list; }
			set { _list = value; }
		}
		#endregion

		public abstract BRIRERELBatchCommand Command { get; }

		#region Internals
		/// <summary>
		/// The id argument becomes the Method ID attribute while _id becomes the ID SetVar, so the
		/// two values differ and come from separate sources.
		/// </summary>
		internal void Write(XmlWriter writer, string id)
		{
			writer.WriteStartElement("Method");
			writer.WriteAttributeString("ID", id);

			if (!string.IsNullOrEmpty(_list))
			{
				writer.WriteStartElement("SetList");
				writer.WriteAttributeString("Scope", "Request");
				writer.WriteString(_list);
				writer.WriteEndElement();
			}

			WriteSetVar(writer, "ID", _id);
			// The command is sent as its enum name, so renaming an BRIRERELBatchCommand member changes
			// the XML.
			WriteSetVar(writer, "Cmd", Command.ToString());

			WriteMethodSpecificXml(writer);

			writer.WriteEndElement();
		}

		protected abstract void WriteMethodSpecificXml(XmlWriter writer);

		protected static void WriteSetVar(XmlWriter writer, string name, string value)
		{
			writer.WriteStartElement("SetVar");
			writer.WriteAttributeString("Name", name);
			writer.WriteString(value);
			writer.WriteEndElement();
		}
		#endregion
	}
}
