/*
 * Re-indents an XML string for display by reading it node by node with an XmlTextReader and
 * writing each element tag on its own line. Both public Format overloads delegate to FormatImpl,
 * which keeps the current indentation as a running count of spaces that starts at the margin. Text
 * and CDATA content are written escaped. Node types the switch does not handle, such as comments,
 * processing instructions, the declaration and whitespace, are dropped. Malformed input makes the
 * reader throw XmlException, which propagates after the reader is closed.
 */
namespace AldaTec.Xml
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Text;
    using System.Xml;

    #endregion

    /// <summary>
    /// Provides utility methods to format XML strings for the presentation purposes.
    /// </summary>
    public static class XmlFormatter
    {
        #region Constants

        /// <summary>
        /// The line break is a fixed CRLF rather than Environment.NewLine.
        /// </summary>
        private const string NL = "\r\n";

        #endregion

        #region Public Methods

        /// <summary>
        /// Format Xml string with 0 margin and 2 indents.
        /// </summary>
        /// <param name="xml">String contains Xml.</param>
        /// <returns>Formatted Xml string.</returns>
        public static string Format(string xml)
        {
            return FormatImpl(xml, 0, 2);
        }

        /// <summary>
        /// Format Xml string with the specified margin and indent.
        /// </summary>
        /// <param name="xml">String contains Xml.</param>
        /// <param name="margin">Left margin in spaces.</param>
        /// <param name="indent">Number of spaces in each indent.</param>
        /// <returns>Formatted Xml string.</returns>
        public static string Format(string xml, int margin, int indent)
        {
            return FormatImpl(xml, margin, indent);
        }

        #endregion

        #region Private Methods

        private static string FormatImpl(string xml, int margin, int indent)
        {
            // Doubling the input length only sizes the first allocation, leaving room for the
            // added spaces and line breaks.
            var builder = new StringBuilder(xml.Length * 2);

            XmlReader reader = null;
            try
            {
                var position = margin;
                // With a null XmlResolver, external resources such as DTDs are not fetched.
                reader = new XmlTextReader(new StringReader(xml)) { XmlResolver = null };
                while (reader.Read())
                {
                    var type = reader.NodeType;
                    switch (type)
                    {
                        case XmlNodeType.Element:
                            // This is read before MoveToAttribute, because once the reader sits on
                            // an attribute IsEmptyElement no longer describes the element.
                            var empty = reader.IsEmptyElement;
                            builder.Append(NL);
                            for (var i = 0; i < position; i++)
                            {
                                builder.Append(' ');
                            }
                            builder.Append('<').Append(reader.Name);
                            var attributeCount = reader.AttributeCount;
                            if (attributeCount > 0)
                            {
                                for (var i = 0; i < attributeCount; i++)
                                {
                                    reader.MoveToAttribute(i);
                                    builder.Append(' ').Append(reader.Name).Append("=\"");
                                    builder.Append(System.Security.SecurityElement.Escape(reader.Value)).Append('"');
                                }
                            }
                            if (empty)
                            {
                                builder.Append("/>");
                            } 
                            else
                            {
                                builder.Append('>');
                                // Only open elements deepen the indent, since a self-closing
                                // element has no EndElement to undo it.
                                position += indent;
                            }
                            break;
                        case XmlNodeType.Text:
                        case XmlNodeType.CDATA:
                            // CDATA content is escaped and written as plain text, so the CDATA
                            // markers do not appear in the output.
                            builder.Append(System.Security.SecurityElement.Escape(reader.Value));
                            break;
                        case XmlNodeType.EndElement:
                            position -= indent;
                            // A trailing '>' means a tag came just before, so the closing tag goes
                            // on its own line. After text it stays inline. For example,
                            // <a><b/></a> with margin 0 and indent 2 gives "\r\n<a>\r\n
                            // <b/>\r\n</a>".
                            if (builder[builder.Length - 1] == '>')
                            {
                                builder.Append(NL);
                                for (var i = 0; i < position; i++)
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
                    // Closing in finally releases the reader even when parsing throws.
                    reader.Close();
                }
            }

            return builder.ToString();
        }

        #endregion
    }
}
