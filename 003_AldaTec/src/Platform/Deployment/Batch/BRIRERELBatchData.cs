/*
 * Builds a Batch XML document from an ordered collection of batch methods and passes it to
 * SPWeb.ProcessBatchData, logging both the request and the result at debug level. The method
 * collection is created on first access. Process calls ToXml, so the methods must be added before
 * Process runs.
 */
namespace AldaTec.Platform.Deployment.Batch
{
	using System;
	using System.IO;
	using System.Text;
	using System.Xml;
	using Microsoft.SharePoint;
	using AldaTec.Diagnostics;

	public sealed class BRIRERELBatchData
	{
		private readonly ILog _log = LogManager.GetLogger();
		private BRIRERELBatchMethodCollection _methods;

		public BRIRERELBatchData()
		{
		}

		private ILog Log
		{
			get { return _log; }
		}

		#region Properties
		public BRIRERELBatchMethodCollection Methods
		{
			get
			{
				if (_methods == null)
					_methods = new BRIRERELBatchMethodCollection();
				return _methods;
			}
		}
		#endregion

		public string Process(SPWeb web)
		{
			var xml = ToXml();
			Log.Debug("Processing batch data:" + Environment.NewLine + xml);

			var result = web.ProcessBatchData(xml);
			Log.Debug("Batch process result:" + Environment.NewLine + result);

			return result;
		}

		public string ToXml()
		{
			var setttings = new XmlWriterSettings
			{
				Encoding = Encoding.Default,
				OmitXmlDeclaration = true,
				Indent = true,
				CloseOutput = true
			};

			const int initialSize = 512;
			var sb = new StringBuilder(initialSize);
			using (var writer = XmlWriter.Create(new StringWriter(sb), setttings))
			{
				writer.WriteRaw("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
				writer.WriteStartElement("Batch");
				writer.WriteAttributeString("OnError", "Return");

				var count = 0;
				foreach (var method in Methods)
				{
					count++;
					// The Method ID attribute is the 1-based position in the collection, so the
					// third method writes ID="3". The method's own Id goes into an ID SetVar
					// instead.
					method.Write(writer, count.ToString());
				}
				writer.WriteEndElement();
			}

			return sb.ToString();
		}
	}
}
