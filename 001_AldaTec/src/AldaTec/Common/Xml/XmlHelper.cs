using System;
using System.IO;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace AldaTec.Xml
{
	public static class XmlHelper
	{
		public static string ToXml(object o)
		{
			return XmlHelper.ToXml(o, true);
		}

		public static string ToXml(object o, bool formatted)
		{
			return XmlHelper.Serialize(o, formatted);
		}

		/// <summary>
		/// Replaces characters outside the XML 1.0 Char range with spaces. Tab, LF and CR are kept.
		/// Length never changes, so character positions stay the same.
		/// </summary>
		public static string ToValidXml(string xml)
		{
			char[] chars = xml.ToCharArray();

			for (int x = 0, y = chars.Length; (x < y); x++)
			{
				char c = chars[x];

				switch (c)
				{
					case (char)0x0A:
					case (char)0x0D:
					case (char)0x09:
						continue;
				}

				// A surrogate pair is a character above U+FFFF and is kept whole.
				if (char.IsSurrogatePair(xml, x))
				{
					x++;
					continue;
				}

				// Allowed ranges are 0x20–0xD7FF and 0xE000–0xFFFD. A lone surrogate half
				// (0xD800–0xDFFF) falls outside both and is replaced too.
				if ((c < 0x20) || (c > 0xD7FF))
				{
					if ((c < 0xE000) || (c > 0xFFFD))
					{
						chars[x] = ' ';
					}
				}
			}

			return new string(chars);
		}

		public static string Format(string xml)
		{
			// Uses a margin of 0 and an indent of 2 spaces per nesting level.
			return XmlHelper.FormatCore(xml, 0, 2);
		}

		public static string Format(string xml, int margin, int indent)
		{
			return XmlHelper.FormatCore(xml, margin, indent);
		}

		/// <summary>
		/// XmlSerializer is built for the runtime type, so passing null throws before anything is
		/// written. Output has no XML declaration.
		/// </summary>
		private static string Serialize(object o, bool formatted)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Encoding = Encoding.UTF8;
			settings.OmitXmlDeclaration = true;
			settings.Indent = formatted;
			// Closing the writer also closes the StringWriter. The builder is still readable
			// afterwards.
			settings.CloseOutput = true;

			StringBuilder builder = new StringBuilder(0x400);

			using (XmlWriter writer = XmlWriter.Create(new StringWriter(builder), settings))
			{
				XmlSerializer serializer = new XmlSerializer(o.GetType());
				serializer.Serialize(writer, o);
			}

			return builder.ToString();
		}

		/// <summary>
		/// Rebuilds only elements, attributes, text, CDATA, comments and end tags. Processing
		/// instructions and the declaration are dropped.
		/// </summary>
		private static string FormatCore(string xml, int margin, int indent)
		{
			StringBuilder builder = new StringBuilder(xml.Length * 2);
			XmlReader reader = null;

			try
			{
				int currentIndent = margin;

				XmlTextReader textReader = new XmlTextReader(new StringReader(xml));
				// Clearing the resolver stops DTD or entity references from being fetched from
				// outside.
				textReader.XmlResolver = null;
				reader = textReader;

				while (reader.Read())
				{
					XmlNodeType nodeType = reader.NodeType;
					bool isEmpty;
					int j, attributeCount, l, m;
					switch (nodeType)
					{
						case XmlNodeType.Element:
							isEmpty = reader.IsEmptyElement;
							// Every start tag begins on a new line, so the result starts with a
							// newline.
							builder.Append(Environment.NewLine);

							for (j = 0; (j < currentIndent); j++)
							{
								builder.Append(' ');
							}

							builder.Append('<').Append(reader.Name);

							attributeCount = reader.AttributeCount;

							if (attributeCount > 0)
							{
								for (l = 0; (l < attributeCount); l++)
								{
									reader.MoveToAttribute(l);

									builder.Append(' ').Append(reader.Name).Append("=\"");
									// Attribute values are escaped again, so a quote or '<' in a
									// value keeps the output valid XML.
									builder.Append(SecurityElement.Escape(reader.Value)).Append('\"');
								}
							}

							// An empty element does not change the indent. No EndElement node
							// follows it.
							if (isEmpty)
							{
								builder.Append("/>");
							}
							else
							{
								builder.Append('>');
								currentIndent += indent;
							}
							break;
						case XmlNodeType.Text:
							// Text is escaped again, so an entity such as &amp; in the input
							// comes out as &amp;.
							builder.Append(SecurityElement.Escape(reader.Value));
							break;
						case XmlNodeType.CDATA:
							builder.Append("<![CDATA[").Append(reader.Value).Append("]]>");
							break;
						case XmlNodeType.Comment:
							builder.Append("<!--").Append(reader.Value).Append("-->");
							break;
						case XmlNodeType.EndElement:
							currentIndent -= indent;

							// A closing tag goes on its own line only when the last output was a
							// tag. After text it stays inline, giving "<a>text</a>".
							if (builder[builder.Length - 1] == '>')
							{
								builder.Append(Environment.NewLine);

								for (m = 0; (m < currentIndent); m++)
								{
									builder.Append(' ');
								}
							}

							builder.Append("</").Append(reader.Name).Append('>');
							break;
					}
				}
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}

			return builder.ToString();
		}
	}
}
