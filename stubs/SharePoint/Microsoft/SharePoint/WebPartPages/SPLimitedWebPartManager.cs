// Stand-in for SharePoint Server 2013: the Web Part manager of a page outside a request.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>
    /// Reads and changes the Web Parts stored on a page (or, read-only, on a version of it). Parts are
    /// exported and imported in the Web Part v3 format: webParts/webPart/metaData/type and
    /// data/properties/property.
    /// </summary>
    public sealed class SPLimitedWebPartManager : IDisposable
    {
        private const string V3 = "http://schemas.microsoft.com/WebPart/v3";
        private readonly SPFile file;
        private readonly int versionId;
        private readonly Dictionary<WebPart, WebPartData> parts = new Dictionary<WebPart, WebPartData>();
        private List<WebPart> ordered;

        internal SPLimitedWebPartManager(SPFile file, int versionId)
        {
            this.file = file;
            this.versionId = versionId;
        }

        public SPWeb Web
        {
            get { return this.file.Web; }
        }

        public SPLimitedWebPartCollection WebParts
        {
            get
            {
                if (this.ordered == null)
                {
                    this.ordered = new List<WebPart>();
                    foreach (WebPartData data in this.Stored.OrderBy(p => p.ZoneId).ThenBy(p => p.ZoneIndex))
                    {
                        WebPart part = Materialize(data);
                        this.parts.Add(part, data);
                        this.ordered.Add(part);
                    }
                }

                return new SPLimitedWebPartCollection(this.ordered);
            }
        }

        private List<WebPartData> Stored
        {
            get
            {
                if (this.versionId == 0)
                {
                    return this.file.Data.WebParts ?? new List<WebPartData>();
                }

                FileVersionData version = this.file.Data.Versions.FirstOrDefault(v => v.Id == this.versionId);
                if (version == null)
                {
                    throw new SPException("The version " + this.versionId + " of the file " + this.file.ServerRelativeUrl + " does not exist.");
                }

                return version.WebParts ?? new List<WebPartData>();
            }
        }

        public string GetZoneID(WebPart webPart)
        {
            return this.DataOf(webPart).ZoneId;
        }

        public Guid GetStorageKey(WebPart webPart)
        {
            return this.DataOf(webPart).StorageKey;
        }

        /// <summary>Writes the part in the Web Part v3 format.</summary>
        public void ExportWebPart(WebPart webPart, XmlWriter writer)
        {
            if (webPart.ExportMode == WebPartExportMode.None)
            {
                throw new WebPartPageUserException("The Web Part '" + webPart.Title + "' cannot be exported.");
            }

            StoredWebPart stored = webPart as StoredWebPart;
            writer.WriteStartElement("webParts");
            writer.WriteStartElement("webPart", V3);
            writer.WriteStartElement("metaData", V3);
            writer.WriteStartElement("type", V3);
            writer.WriteAttributeString("name", stored != null && stored.TypeName != null ? stored.TypeName : webPart.GetType().FullName);
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteStartElement("data", V3);
            writer.WriteStartElement("properties", V3);
            WriteProperty(writer, "Title", webPart.Title);
            WriteProperty(writer, "Hidden", webPart.Hidden ? "True" : "False");
            if (stored != null)
            {
                foreach (KeyValuePair<string, string> property in stored.Properties)
                {
                    WriteProperty(writer, property.Key, property.Value);
                }
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.Flush();
        }

        /// <summary>Reads a part in the Web Part v3 format; errors come back in errorMessage and null is returned.</summary>
        public WebPart ImportWebPart(XmlReader reader, out string errorMessage)
        {
            // Only the v3 layout is read, so a v2 definition is reported as having no type,
            // whereas SharePoint imports both formats.
            errorMessage = null;
            try
            {
                var document = new XmlDocument { XmlResolver = null };
                document.Load(reader);
                var names = new XmlNamespaceManager(document.NameTable);
                names.AddNamespace("wp", V3);
                XmlElement type = document.SelectSingleNode("//wp:webPart/wp:metaData/wp:type", names) as XmlElement;
                if (type == null)
                {
                    errorMessage = "The Web Part definition has no type.";
                    return null;
                }

                var data = new WebPartData { TypeName = type.GetAttribute("name") };
                foreach (XmlElement property in document.SelectNodes("//wp:webPart/wp:data/wp:properties/wp:property", names))
                {
                    data.Properties[property.GetAttribute("name")] = property.InnerText;
                }

                return Materialize(data);
            }
            catch (XmlException ex)
            {
                errorMessage = ex.Message;
                return null;
            }
        }

        public void AddWebPart(WebPart webPart, string zoneId, int zoneIndex)
        {
            this.EnsureCurrent();
            var data = new WebPartData
            {
                ZoneId = zoneId ?? string.Empty,
                ZoneIndex = zoneIndex,
                IsClosed = webPart.IsClosed,
                Hidden = webPart.Hidden,
                TypeName = webPart is StoredWebPart ? ((StoredWebPart)webPart).TypeName : webPart.GetType().FullName
            };
            data.Properties["Title"] = webPart.Title;
            if (webPart is StoredWebPart)
            {
                foreach (KeyValuePair<string, string> property in ((StoredWebPart)webPart).Properties)
                {
                    data.Properties[property.Key] = property.Value;
                }
            }

            FarmStore.Write(farm => this.file.Data.WebParts.Add(data));
            this.parts[webPart] = data;
            if (this.ordered != null)
            {
                this.ordered.Add(webPart);
            }
        }

        public void CloseWebPart(WebPart webPart)
        {
            this.EnsureCurrent();
            WebPartData data;
            if (this.parts.TryGetValue(webPart, out data))
            {
                FarmStore.Write(farm => this.file.Data.WebParts.First(p => p.StorageKey == data.StorageKey).IsClosed = true);
            }
        }

        public void DeleteWebPart(WebPart webPart)
        {
            this.EnsureCurrent();
            WebPartData data = this.DataOf(webPart);
            FarmStore.Write(farm => this.file.Data.WebParts.RemoveAll(p => p.StorageKey == data.StorageKey));
            this.parts.Remove(webPart);
            if (this.ordered != null)
            {
                this.ordered.Remove(webPart);
            }
        }

        public void Dispose()
        {
            this.parts.Clear();
            this.ordered = null;
        }

        private void EnsureCurrent()
        {
            if (this.versionId != 0)
            {
                throw new SPException("The Web Parts of a former version cannot be changed.");
            }
        }

        private WebPartData DataOf(WebPart webPart)
        {
            WebPartData data;
            if (!this.parts.TryGetValue(webPart, out data))
            {
                throw new WebPartPageUserException("The Web Part is not on the page " + this.file.ServerRelativeUrl + ".");
            }

            return data;
        }

        /// <summary>
        /// Only XsltListViewWebPart is recreated as its own type; any other stored type comes back
        /// as a StoredWebPart holding TypeName and its properties as strings, whereas SharePoint
        /// creates an instance of the stored type and sets its typed properties.
        /// </summary>
        private static WebPart Materialize(WebPartData data)
        {
            StoredWebPart part = data.TypeName == typeof(XsltListViewWebPart).FullName ? new XsltListViewWebPart() : new StoredWebPart();
            part.TypeName = data.TypeName;
            foreach (KeyValuePair<string, string> property in data.Properties)
            {
                if (property.Key == "Title")
                {
                    part.Title = property.Value;
                }
                else if (property.Key == "Hidden")
                {
                    part.Hidden = "True".Equals(property.Value, StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    part.Properties[property.Key] = property.Value;
                }
            }

            if (data.Hidden)
            {
                part.Hidden = true;
            }

            part.ID = "g_" + data.StorageKey.ToString("D").Replace('-', '_');
            return part;
        }

        private static void WriteProperty(XmlWriter writer, string name, string value)
        {
            writer.WriteStartElement("property", V3);
            writer.WriteAttributeString("name", name);
            // Every property is written with type string, whereas SharePoint writes each property
            // with its own type.
            writer.WriteAttributeString("type", "string");
            writer.WriteString(value ?? string.Empty);
            writer.WriteEndElement();
        }
    }
}
