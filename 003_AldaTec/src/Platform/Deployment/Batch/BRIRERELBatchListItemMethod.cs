/*
 * Base for batch methods that save a list item: it reports Save as its command and adds one Field
 * element carrying the title.
 */
namespace AldaTec.Platform.Deployment.Batch
{
	using System.Xml;

	public abstract class BRIRERELBatchListItemMethod : BRIRERELBatchMethod
	{
		private string _title;

		protected BRIRERELBatchListItemMethod()
		{
		}

		protected BRIRERELBatchListItemMethod(string id)
			: base(id)
		{
		}

		#region Properties
		public override BRIRERELBatchCommand Command
		{
			get { return BRIRERELBatchCommand.Save; }
		}

		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}
		#endregion

		protected override void WriteMethodSpecificXml(XmlWriter writer)
		{
			// A null or empty title writes no Field element at all, so the method carries only the
			// SetList and SetVar parts.
			if (!string.IsNullOrEmpty(_title))
				WriteField(writer, "Title", _title);
		}

		private static void WriteField(XmlWriter writer, string name, string value)
		{
			writer.WriteStartElement("Field");
			writer.WriteAttributeString("Name", name);
			writer.WriteString(value);
			writer.WriteEndElement();
		}
	}
}
