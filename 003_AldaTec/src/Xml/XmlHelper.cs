namespace AldaTec.Xml
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Security;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    #endregion

    /// <summary>
    /// Provides utility methods to work with Xml in the serialized state for the object model.
    /// </summary>
    public static class XmlHelper
    {
        #region Public Methods

        /// <summary>
        /// Serialize the object to Xml string.
        /// </summary>
        /// <remarks>
        /// The object model supports only real .Net object types since serialization heavily uses reflection.
        /// </remarks>
        /// <param name="o">Object to serialize.</param>
        /// <returns>Serialized string.</returns>
        public static string ToXml(object o)
        {
            // Indented output is the default.
            return DoToXml(o, true);
        }

        /// <summary>
        /// Serialize the object to Xml string without indentations.
        /// </summary>
        /// <remarks>
        /// The object model supports only real .Net object types since serialization heavily uses reflection.
        /// </remarks>
        /// <param name="o">Object to serialize.</param>
        /// <param name="formatted">Whether the Xml should be formatted.</param>
        /// <returns>Serialized string.</returns>
        public static string ToXml(object o, bool formatted)
        {
            return DoToXml(o, formatted);
        }

        /// <summary>
        /// Converts an input string to a valid Xml string by replacing all occurrences
        /// of the invalid Xml characters with spaces.
        /// </summary>
        /// <param name="xml">Original, possibly invalid, Xml.</param>
        /// <returns>Valid Xml.</returns>
        public static string ToValidXml(string xml)
        {
            // Keeps tab, LF, CR, 0x20–0xD7FF, 0xE000–0xFFFD and valid surrogate pairs. Any other
            // character is replaced by a space, so the length never changes.
            var buffer = xml.ToCharArray();
            
            var i = 0;
            var size = buffer.Length;

            var replaced = false;

            while (i < size)
            {
                var ch = buffer[i];
                switch (ch)
                {
                    case '\n':
                    case '\r':
                    case '\t':
                        break;

                    default:
                        // A valid high/low pair is kept and both halves are skipped. A lone
                        // surrogate falls in the replaced range.
                        if (char.IsSurrogatePair(xml, i))
                        {
                            ++i;
                        }
                        else if ((ch < 0x20 || ch > 0xD7FF) && (ch < 0xE000 || ch > 0xFFFD))
                        {
                            replaced = true;
                            buffer[i] = ' ';
                        }
                        break;
                }
                ++i;
            }

            // The original instance is returned when nothing was replaced, so no new string is
            // allocated.
            return replaced ? new string(buffer) : xml;
        }

        /// <summary>
        /// Format Xml string with 0 margin and 2 indents.
        /// </summary>
        /// <param name="xml">String contains Xml.</param>
        /// <returns>Formatted Xml string.</returns>
        public static string Format(string xml)
        {
            return DoFormat(xml, 0, 2);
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
            return DoFormat(xml, margin, indent);
        }

        #endregion

        #region Private Methods

        static string DoToXml(object o, bool pretty)
        {
            var settings = new XmlWriterSettings();
            settings.Encoding = Encoding.UTF8;
            // No declaration is written, so the output carries no encoding claim; the result is a
            // .NET string.
            settings.OmitXmlDeclaration = true;
            settings.Indent = pretty;
            // Disposing the XmlWriter closes the StringWriter. sb is read afterwards, which still
            // works because the StringBuilder is not closed with it.
            settings.CloseOutput = true;

            var sb = new StringBuilder(1024);
            using (var writer = XmlWriter.Create(new StringWriter(sb), settings))
            {
                // The serializer uses the runtime type, not the declared one. A null object throws
                // NullReferenceException at GetType.
                var serializer = new XmlSerializer(o.GetType());
                serializer.Serialize(writer, o);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Same layout rules as XmlFormatter, but with Environment.NewLine, CDATA kept as CDATA,
        /// and comments kept.
        /// </summary>
        static string DoFormat(string xml, int margin, int indent)
        {
            var builder = new StringBuilder(xml.Length * 2);

            XmlReader reader = null;
            try
            {
                var position = margin;
                reader = new XmlTextReader(new StringReader(xml)) { XmlResolver = null };
                while (reader.Read())
                {
                    var type = reader.NodeType;
                    switch (type)
                    {
                        case XmlNodeType.Element:
                            var empty = reader.IsEmptyElement;
                            builder.Append(Environment.NewLine);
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
                                    builder.Append(SecurityElement.Escape(reader.Value)).Append('"');
                                }
                            }
                            if (empty)
                            {
                                builder.Append("/>");
                            }
                            else
                            {
                                builder.Append('>');
                                position += indent;
                            }
                            break;
                        case XmlNodeType.Text:
                            builder.Append(SecurityElement.Escape(reader.Value));
                            break;
                        case XmlNodeType.CDATA:
                            // CDATA and comment content is written raw inside its markers, without
                            // escaping.
                            builder.Append("<![CDATA[").Append(reader.Value).Append("]]>");
                            break;
                        case XmlNodeType.Comment:
                            builder.Append("<!--").Append(reader.Value).Append("-->");
                            break;
                        case XmlNodeType.EndElement:
                            position -= indent;
                            // Comments and CDATA also end in '>', so a closing tag after either
                            // goes on its own line.
                            if (builder[builder.Length - 1] == '>')
                            {
                                builder.Append(Environment.NewLine);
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
                    reader.Close();
                }
            }

            return builder.ToString();
        }

        #endregion
    }
}
