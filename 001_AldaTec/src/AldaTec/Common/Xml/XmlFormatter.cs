using System.Xml;
using System.IO;
using System.Text;

namespace AldaTec.Xml
{
	/// <summary>
	/// Static-only helper; the private constructor prevents instances.
	/// </summary>
	public class XmlFormatter
	{
		private XmlFormatter()
		{
		}

		///<summary>
		/// Returns formatted xml using the given margin and indent.
		///</summary>
		///<param name="xml">Xml to format</param>
		///<param name="margin">Number of spaces before the root element</param>
		///<param name="indent">Number of spaces added for each nesting level</param>
		///<returns>The formatted xml</returns>
		public static string Format(string xml,int margin,int indent)
		{
			return PrintXml(xml, margin, indent);
		}

		///<summary>
		/// Returns formatted xml without margin and with an indent of two spaces.
		///</summary>
		///<param name="xml">Xml to format</param>
		///<returns>The formatted xml</returns>
		public static string Format(string xml)
		{
			return PrintXml(xml, 0, 2);
		}

		/// <summary>
		/// Returns formatted xml using the given margin and indent.
		/// </summary>
		/// <param name="xml">Xml to format</param>
		private static string PrintXml(string xml, int margin, int indent)
		{
			// The output is preallocated at twice the input length, since indentation and line
			// breaks make it longer than the input.
			StringBuilder result = new StringBuilder( xml.Length * 2 );
			XmlReader reader = null;
			try
			{
				int indentToUse = margin;
				XmlTextReader textReader = new XmlTextReader( new StringReader( xml ) );
				// No external resolver is used, so DTDs and entities are never fetched.
				textReader.XmlResolver = null;
				reader = textReader;
				while ( reader.Read() )
				{
					XmlNodeType nType = reader.NodeType;
					if ( nType == XmlNodeType.Element )
					{
						// IsEmptyElement is read before the attributes are visited, because
						// MoveToAttribute moves the reader off the element.
						bool isEmpty = reader.IsEmptyElement;
							// do it here since after we printed out attribs this info is gone
						result.Append( "\r\n" );
						int i;
						for ( i = 0; i < indentToUse; i++ )
						{
							result.Append( ' ' );
						}

						result.Append( '<' ).Append( reader.Name );
						// attribs here
						int attributes = reader.AttributeCount;
						if ( attributes > 0 )
						{
							for ( i = 0; i < attributes; i++ )
							{
								reader.MoveToAttribute( i );
								result.Append( ' ' ).Append( reader.Name ).Append( "=\"" );
								// Attribute values are written with quotes and ampersands escaped.
								// Comments and declarations are dropped altogether.
								result.Append( EscapeXml( reader.Value ) ).Append( '"' );
							}
						}
						if ( isEmpty )
						{
							result.Append( "/>" );
						}
						else
						{
							result.Append( '>' );
							// Only non-empty elements increase the depth, which keeps it balanced
							// with EndElement.
							indentToUse += indent;
						}
					}
					else if ( nType == XmlNodeType.Text || nType == XmlNodeType.CDATA )
					{
						// Text and CDATA are written escaped and on the same line as their element.
						result.Append( EscapeXml( reader.Value ) );
					}
					else if ( nType == XmlNodeType.EndElement )
					{
						indentToUse -= indent;
						// A closing tag goes on a new line only after a child element. After text
						// it stays on the same line, so <a>x</a> stays together.
						if ( result[ result.Length - 1 ] == '>' )
						{
							result.Append( "\r\n" );
							for ( int i = 0; i < indentToUse; i++ )
							{
								result.Append( ' ' );
							}
						}
						result.Append( "</" ).Append( reader.Name ).Append( '>' );
					}
				}
			}
			finally
			{
				// The reader is closed even if malformed xml throws during Read.
				if ( reader != null )
				{
					reader.Close();
				}
			}
			// Output starts with a line break before the root element.
			return result.ToString();
		}

		private static string EscapeXml(string value)
		{
			return value.Replace( "&", "&amp;" ).Replace( "<", "&lt;" ).Replace( ">", "&gt;" ).Replace( "\"", "&quot;" );
		}
	}
}
