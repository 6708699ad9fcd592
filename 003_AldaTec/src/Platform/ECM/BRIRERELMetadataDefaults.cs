/*
 * Reads location-based column defaults for a list. A property on the list's root folder names an
 * XML file in the web, and the a elements in that file map folder hrefs to DefaultValue entries.
 * GetDefaultMetadata finds the file and passes its path to GetDefaultMetadataFromXml. That method
 * collects the entries of every href that equals or contains the requested folder, then merges
 * them so that the deepest folder wins for each field. Results are name/value Pairs; a missing or
 * unreadable file gives an empty array.
 */
namespace AldaTec.Platform.ECM
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Web.UI;
    using System.Xml;
    using Microsoft.SharePoint;

    /// <summary>
    /// Loads the MetadataDefaults XML.
    /// </summary>
    public class BRIRERELMetadataDefaults
    {
        #region Private Fields

        /// <summary>
        /// Web used to read the defaults file and list whose root folder names it; both are checked
        /// for null and set once in the constructor.
        /// </summary>
        private readonly SPWeb _web;

        private readonly SPList _list;

        #endregion

        #region Constructor

        public BRIRERELMetadataDefaults(SPWeb web, SPList list)
        {
            if (web == null)
            {
                throw new ArgumentNullException("web");
            }
            if (list == null)
            {
                throw new ArgumentNullException("list");
            }

            _web = web;
            _list = list;
        }

        #endregion

        /// <summary>
        /// Returns an empty array when the root folder property is missing or empty; otherwise the
        /// stored path is handed to the XML reader as is.
        /// </summary>
        public Pair[] GetDefaultMetadata(string folderPath)
        {
            Pair[] result = new Pair[] { };

            string metadataDefaultsPath = (string)this._list.RootFolder.Properties["client_LocationBasedMetadataDefaults_file"];
            if (!string.IsNullOrEmpty(metadataDefaultsPath))
            {
                result = GetDefaultMetadataFromXml(metadataDefaultsPath, folderPath);
            }

            return result;
        }

        /// <summary>
        /// Each Pair holds the FieldName attribute in First and the DefaultValue element text in
        /// Second.
        /// </summary>
        private Pair[] GetDefaultMetadataFromXml(string metadataDefaultsPath, string folderPath)
        {
            List<Pair> defaultColumnValues = new List<Pair>();

            try
            {
                string xml = this._web.GetFileAsString(metadataDefaultsPath);
                XmlDocument mdDoc = new XmlDocument();
                // With no resolver, DTDs or external entities referenced by the file are not
                // fetched while it loads.
                mdDoc.XmlResolver = null;
                mdDoc.LoadXml(xml);

                // Keyed by decoded href, holding a separate array of defaults for each matching
                // folder.
                Dictionary<string, Pair[]> defaultColumnValuesByFolder = new Dictionary<string, Pair[]>();

                // Load the <a> elements
                XmlNodeList aElements = mdDoc.SelectNodes(@"/MetadataDefaults/a");
                if (aElements != null)
                {
                    foreach (XmlNode aElement in aElements)
                    {
                        if (aElement.Attributes != null)
                        {
                            XmlAttribute hrefAttr = aElement.Attributes["href"];
                            if (hrefAttr != null)
                            {
                                // A href represents a folder path where the default values apply.
                                string href = hrefAttr.Value;
                                // The ancestor test matches only whole path segments and ignores
                                // case. For folderPath /Docs/A/B, href /Docs/A matches because the
                                // next character is '/'. For folderPath /Docs/AB it does not
                                // match, since the next character is 'B'.
                                if (!string.IsNullOrEmpty(href))
                                {
                                    // href is url encoded, so decode.
                                    href = Uri.UnescapeDataString(href);

                                    // Check if the folder path is a decendent.
                                    if (folderPath.StartsWith(href, StringComparison.OrdinalIgnoreCase) && (folderPath.Length == href.Length || href.EndsWith("/") || folderPath[href.Length] == '/'))
                                    {
                                        // Load the <DefaultValue> elements for the current <a> folder.
                                        XmlNodeList defaultValueElements = aElement.SelectNodes("DefaultValue");
                                        // The shared list is cleared and refilled for each
                                        // matching folder, then copied with ToArray, so each
                                        // dictionary entry keeps its own values.
                                        if (defaultValueElements != null)
                                        {
                                            // Remove previous values found in the parent folder.
                                            defaultColumnValues.Clear();

                                            // Read the columns/values
                                            foreach (XmlNode defaultValueElement in defaultValueElements)
                                            {
                                                if (defaultValueElement.Attributes != null)
                                                {
                                                    XmlAttribute fieldNameAttr = defaultValueElement.Attributes["FieldName"];
                                                    // DefaultValue elements without a FieldName
                                                    // attribute are skipped.
                                                    if (fieldNameAttr != null)
                                                    {
                                                        string columnName = fieldNameAttr.Value;
                                                        string columnValue = defaultValueElement.InnerText;
                                                        defaultColumnValues.Add(new Pair(columnName, columnValue));
                                                    }
                                                }
                                            }

                                            defaultColumnValuesByFolder.Add(href, defaultColumnValues.ToArray());
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Sort the parent paths by longest to shortest, so that the most specific folder is closest to our folderPath.
                    AldaTec.Collections.StringList keys = new AldaTec.Collections.StringList();
                    keys.AddRange(defaultColumnValuesByFolder.Keys);
                    // Comparing the second length to the first sorts the keys by descending
                    // length, so deeper folders come first.
                    keys.Sort(delegate(string one, string two)
                    {
                        return two.Length.CompareTo(one.Length);
                    });

                    // Create the metadata defaults array by using the parent with the longest parent path.
                    defaultColumnValues.Clear();
                    // Example: /Docs gives Title=x and Dept=y, and /Docs/A gives Dept=z. /Docs/A
                    // is taken first, so the result is Dept=z, Title=x.
                    foreach (string key in keys)
                    {
                        foreach (Pair defaultValue in defaultColumnValuesByFolder[key])
                        {
                            // Don't add if column has already been found.
                            bool alreadyAdded = false;
                            foreach (Pair addedValue in defaultColumnValues)
                            {
                                // object.Equals on the two name strings is case-sensitive, so
                                // names that differ only in case are both kept.
                                if (object.Equals(addedValue.First, defaultValue.First))
                                {
                                    alreadyAdded = true;
                                    break;
                                }
                            }

                            if (!alreadyAdded)
                            {
                                defaultColumnValues.Add(defaultValue);
                            }
                        }
                    }
                }
            }
            catch (XmlException)
            {
            }
            catch (IOException)
            {
            }

            // An XmlException or IOException is swallowed; if the file cannot be read or parsed,
            // the list is still empty and an empty array comes back.
            return defaultColumnValues.ToArray();
        }
    }
}
