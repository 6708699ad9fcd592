/*
 * Opens an Open XML package for reading and writing and removes named properties from the
 * documentManagement block of its custom XML parts. Callers construct it with a path, call
 * RemoveDocumentManagementProperties, and then dispose it so the package is closed. The static
 * IsMicrosoftOfficeDocument lets a caller check a file name by its extension first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Xml.Serialization;

namespace AldaTec.Platform.ECM
{
    public class OpenXmlDocument : IDisposable
    {
        private readonly Package _package;
        private readonly AldaTec.Diagnostics.ILog _logger = AldaTec.Diagnostics.LogManager.GetLogger();

        public OpenXmlDocument(string path)
        {
            _logger.Debug("Opening the Open XML document '" + path + "'");
            // FileMode.Open requires the file to exist already, and ReadWrite lets parts be
            // rewritten in place.
            _package = Package.Open(path, FileMode.Open, FileAccess.ReadWrite);
        }

        /// <summary>
        /// Holds lower-case extensions with their leading dot, which IsMicrosoftOfficeDocument
        /// compares against the lower-cased extension of a file name.
        /// </summary>
        private static ISet<string> _extensions = new HashSet<string>();

        static OpenXmlDocument()
        {
            _extensions.Add(".docx");
            _extensions.Add(".docm");
            _extensions.Add(".dotx");
            _extensions.Add(".dotm");
            _extensions.Add(".xlsx");
            _extensions.Add(".xlsm");
            _extensions.Add(".xltx");
            _extensions.Add(".xltm");
            _extensions.Add(".pptx");
            _extensions.Add(".pptm");
            _extensions.Add(".ppsx");
            _extensions.Add(".ppsm");
            _extensions.Add(".sldx");
            _extensions.Add(".sldm");
            _extensions.Add(".potx");
            _extensions.Add(".potm");
        }

        public static bool IsMicrosoftOfficeDocument(string filename)
        {
            // The extension runs from the last dot, so "report.v2.DOCX" yields ".docx" and
            // matches. A dot at index 0, as in ".docx", or no dot at all returns false.
            int extensionSeparator = filename.LastIndexOf('.');
            if (extensionSeparator > 0)
            {
                var extension = filename.Substring(extensionSeparator).ToLower();
                return _extensions.Contains(extension);
            }

            return false;
        }

        public void RemoveDocumentManagementProperties(IEnumerable<string> properties)
        {
            // Only parts whose URI begins with /customXml/item are examined.
            foreach (var part in _package.GetParts())
            {
                if (part.Uri.OriginalString.StartsWith("/customXml/item"))
                {
                    string content;
                    string newContent;
                    using (var stream = new StreamReader(part.GetStream()))
                    {
                        content = stream.ReadToEnd();
                        newContent = RemoveProperties(content, properties);
                    }

                    // A null result means the part has no documentManagement block or none of the
                    // properties were found, so the part is left untouched.
                    if (newContent != null)
                    {
                        using (var stream = new StreamWriter(part.GetStream(FileMode.Create, FileAccess.Write)))
                        {
                            stream.Write(newContent);
                            // Overwrite the rest of the file as the content might not be identical in length as the original
                            for (int i = newContent.Length, count = content.Length; i < count; ++i)
                            {
                                stream.Write(" ");
                            }
                            // This break leaves the foreach, so at most one custom XML part is
                            // rewritten per call.
                            break;
                        }
                    }
                }
            }
        }

        private string RemoveProperties(string content, IEnumerable<string> properties)
        {
            // The block must start after position 0 and have a closing tag after it. This opening
            // tag is matched case-sensitively, while the property tags below are matched ignoring
            // case.
            var documentManagementTagIndex = content.IndexOf("<documentManagement>");
            if (documentManagementTagIndex > 0 && content.IndexOf( "</documentManagement>", documentManagementTagIndex ) > documentManagementTagIndex)
            {
                string newContent = content;

                foreach (var property in properties)
                {
                    // The start tag needs a trailing space, so only elements written with
                    // attributes, such as <Owner xmlns="...">, are matched. For each property,
                    // only its first occurrence after the block start is removed.
                    string startTag = "<" + property + " ";
                    string endTag = "</" + property + ">";
                    int startIndex = newContent.IndexOf(startTag, documentManagementTagIndex, StringComparison.OrdinalIgnoreCase);
                    if (startIndex > 0)
                    {
                        int endIndex = newContent.IndexOf(endTag, startIndex, StringComparison.OrdinalIgnoreCase);
                        if (endIndex > startIndex)
                        {
                            // For example, with <Owner a="1">abc</Owner>, valueStart points just
                            // past the first '>', so the logged value is "abc". The whole element,
                            // tags included, is then cut out.
                            int valueStart = newContent.IndexOf(">", startIndex) + 1;
                            int valueLength = (endIndex - valueStart);
                            string value = newContent.Substring(valueStart, valueLength);
                            _logger.Debug("Removing property " + property + ":" + value);

                            newContent = newContent.Substring(0, startIndex) + newContent.Substring(endIndex + endTag.Length);
                        }
                    }
                }

                // newContent becomes a new string only when a removal happened, so comparing
                // references detects a change without comparing the text.
                if (!ReferenceEquals(newContent, content))
                {
                    return newContent;
                }
            }

            return null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        private bool _disposed;
        
        /// <summary>
        /// _disposed makes repeat calls do nothing. The package is closed and then disposed only
        /// when this is called from Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            
            if (disposing)
            {
                _logger.Debug("Closing the Open XML document");
                _package.Close();
                using (_package)
                {
                }
            }

            _disposed = true;
        }
    }
}
