// Stand-in for SharePoint Server 2013: reads and changes the web parts of a page (outside a request).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>
    /// The page's web parts are stored as their exported definitions (.webpart, v3 format: the type
    /// and the values of its personalizable and web-browsable properties) with zone and position;
    /// WebParts makes the parts again from them.
    /// </summary>
    public class SPLimitedWebPartManager : IDisposable
    {
        private static readonly XNamespace V3 = "http://schemas.microsoft.com/WebPart/v3";
        private static readonly XNamespace V2 = "http://schemas.microsoft.com/WebPart/v2";
        private static readonly string[] BaseProperties = { "Title", "Description", "Hidden", "ChromeType", "ChromeState", "AllowClose", "AllowConnect", "AllowEdit", "AllowHide", "AllowMinimize", "AllowZoneChange", "ExportMode", "HelpUrl", "HelpMode", "TitleUrl", "TitleIconImageUrl", "CatalogIconImageUrl" };

        private readonly SPWeb web;
        private readonly Func<List<WebPartData>> stored;
        private readonly bool writable;
        private readonly Dictionary<WebPart, WebPartData> known = new Dictionary<WebPart, WebPartData>();
        private List<WebPart> parts;

        internal SPLimitedWebPartManager(SPWeb web, Func<List<WebPartData>> stored, bool writable)
        {
            this.web = web;
            this.stored = stored;
            this.writable = writable;
        }

        public SPWeb Web
        {
            get { return this.web; }
        }

        public PersonalizationScope Scope
        {
            get { return PersonalizationScope.Shared; }
        }

        public SPLimitedWebPartCollection WebParts
        {
            get
            {
                if (this.parts == null)
                {
                    this.parts = new List<WebPart>();
                    foreach (WebPartData data in this.stored().OrderBy(d => d.ZoneId).ThenBy(d => d.ZoneIndex))
                    {
                        string error;
                        WebPart part = Import(XElement.Parse(data.Xml), out error);
                        if (part != null)
                        {
                            part.ID = "g_" + data.StorageKey.ToString().Replace('-', '_');
                            this.known[part] = data;
                            this.parts.Add(part);
                        }
                    }
                }

                return new SPLimitedWebPartCollection(this.parts);
            }
        }

        public Guid GetStorageKey(WebPart webPart)
        {
            return this.Known(webPart).StorageKey;
        }

        public string GetZoneID(WebPart webPart)
        {
            return this.Known(webPart).ZoneId;
        }

        /// <summary>Adds the part to the zone at the position (written at once).</summary>
        public void AddWebPart(WebPart webPart, string zoneId, int zoneIndex)
        {
            this.CheckWritable();
            WebPartData data;
            bool closed = this.known.TryGetValue(webPart, out data) && data.IsClosed;
            data = new WebPartData { ZoneId = zoneId, ZoneIndex = zoneIndex, IsClosed = closed, Xml = Export(webPart).ToString(SaveOptions.DisableFormatting) };
            FarmStore.Write(f => this.stored().Add(data));
            webPart.ID = "g_" + data.StorageKey.ToString().Replace('-', '_');
            this.known[webPart] = data;
            if (this.parts != null)
            {
                this.parts.Add(webPart);
            }
        }

        public void DeleteWebPart(WebPart webPart)
        {
            this.CheckWritable();
            Guid key = this.GetStorageKey(webPart);
            FarmStore.Write(f => this.stored().RemoveAll(d => d.StorageKey == key));
            this.known.Remove(webPart);
            if (this.parts != null)
            {
                this.parts.Remove(webPart);
            }
        }

        /// <summary>Closes the part (a part not added yet enters its zone closed).</summary>
        public void CloseWebPart(WebPart webPart)
        {
            WebPartData data;
            if (!this.known.TryGetValue(webPart, out data))
            {
                this.known[webPart] = new WebPartData { IsClosed = true };
                return;
            }

            this.CheckWritable();
            Guid key = data.StorageKey;
            FarmStore.Write(f => this.stored().First(d => d.StorageKey == key).IsClosed = true);
        }

        /// <summary>Writes the part's changed properties.</summary>
        public void SaveChanges(WebPart webPart)
        {
            this.CheckWritable();
            Guid key = this.GetStorageKey(webPart);
            string xml = Export(webPart).ToString(SaveOptions.DisableFormatting);
            FarmStore.Write(f => this.stored().First(d => d.StorageKey == key).Xml = xml);
        }

        /// <summary>Writes the part's definition (.webpart, v3); a part whose ExportMode is None cannot be exported.</summary>
        public void ExportWebPart(WebPart webPart, XmlWriter writer)
        {
            if (webPart.ExportMode == WebPartExportMode.None)
            {
                throw new WebPartPageUserException("The web part " + webPart.Title + " cannot be exported.");
            }

            Export(webPart).WriteTo(writer);
            writer.Flush();
        }

        /// <summary>Makes a part from its definition (.webpart v3, or .dwp v2); null with the error when that fails.</summary>
        public WebPart ImportWebPart(XmlReader reader, out string errorMessage)
        {
            XElement root = XElement.Load(reader);
            WebPart part = Import(root, out errorMessage);
            if (part == null)
            {
                throw new WebPartPageUserException(errorMessage);
            }

            return part;
        }

        public void Dispose()
        {
        }

        private static XElement Export(WebPart webPart)
        {
            Type type = webPart.GetType();
            XElement properties = new XElement(V3 + "properties");
            foreach (PropertyInfo property in ExportedProperties(type))
            {
                object value;
                try
                {
                    value = property.GetValue(webPart, null);
                }
                catch (TargetInvocationException e) when (e.InnerException is NotImplementedException)
                {
                    // A property the runtime's System.Web does not implement (Mono) is left out.
                    continue;
                }

                if (value == null)
                {
                    continue;
                }

                TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);
                properties.Add(new XElement(V3 + "property", new XAttribute("name", property.Name), new XAttribute("type", TypeName(property.PropertyType)), converter.ConvertToInvariantString(value)));
            }

            return new XElement(V3 + "webParts",
                new XElement(V3 + "webPart",
                    new XElement(V3 + "metaData",
                        new XElement(V3 + "type", new XAttribute("name", type.FullName + ", " + type.Assembly.GetName().Name)),
                        new XElement(V3 + "importErrorMessage", "Cannot import this Web Part.")),
                    new XElement(V3 + "data", properties)));
        }

        private static WebPart Import(XElement root, out string errorMessage)
        {
            errorMessage = null;
            XElement part = root.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == "webPart" || e.Name.LocalName == "WebPart");
            if (part == null)
            {
                errorMessage = "The XML is no web part definition.";
                return null;
            }

            string typeName;
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.Ordinal);
            if (part.Name.Namespace == V2 || part.Name.LocalName == "WebPart")
            {
                typeName = (string)part.Elements().FirstOrDefault(e => e.Name.LocalName == "TypeName") + ", " + (string)part.Elements().FirstOrDefault(e => e.Name.LocalName == "Assembly");
                foreach (XElement element in part.Elements().Where(e => e.Name.LocalName != "TypeName" && e.Name.LocalName != "Assembly" && !e.HasElements))
                {
                    values[element.Name.LocalName] = element.Value;
                }
            }
            else
            {
                XElement typeElement = part.Descendants().FirstOrDefault(e => e.Name.LocalName == "type");
                typeName = typeElement == null ? null : (string)typeElement.Attribute("name");
                foreach (XElement property in part.Descendants().Where(e => e.Name.LocalName == "property"))
                {
                    values[(string)property.Attribute("name")] = property.Value;
                }
            }

            Type type = typeName == null ? null : Administration.SPPersistedObject.ResolveType(typeName.Trim());
            if (type == null || !typeof(WebPart).IsAssignableFrom(type))
            {
                errorMessage = "The web part type " + typeName + " is not known on this server.";
                return null;
            }

            WebPart webPart = (WebPart)Activator.CreateInstance(type);
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                string value;
                if (values.TryGetValue(property.Name, out value))
                {
                    try
                    {
                        property.SetValue(webPart, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value), null);
                    }
                    catch (Exception e) when (e is NotSupportedException || e is FormatException || e is ArgumentException)
                    {
                        errorMessage = (errorMessage == null ? string.Empty : errorMessage + " ") + "The value of " + property.Name + " could not be read.";
                    }
                }
            }

            return webPart;
        }

        /// <summary>The properties a definition carries: WebPart's own ones and those marked personalizable, web-browsable or with a web part storage.</summary>
        private static IEnumerable<PropertyInfo> ExportedProperties(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .Where(p => BaseProperties.Contains(p.Name) || p.IsDefined(typeof(PersonalizableAttribute), true) || p.IsDefined(typeof(WebBrowsableAttribute), true) || p.IsDefined(typeof(WebPartStorageAttribute), true))
                .Where(p => TypeDescriptor.GetConverter(p.PropertyType).CanConvertFrom(typeof(string)));
        }

        private static string TypeName(Type type)
        {
            if (type == typeof(string))
            {
                return "string";
            }

            if (type == typeof(bool))
            {
                return "bool";
            }

            if (type == typeof(int))
            {
                return "int";
            }

            return type.IsEnum ? type.Name.ToLowerInvariant() : type.FullName;
        }

        private WebPartData Known(WebPart webPart)
        {
            WebPartData data;
            if (!this.known.TryGetValue(webPart, out data) || data.Xml == null)
            {
                throw new WebPartPageUserException("The web part " + webPart.Title + " is not on this page.");
            }

            return data;
        }

        private void CheckWritable()
        {
            if (!this.writable)
            {
                throw new WebPartPageUserException("The web parts of a former version of a page cannot be changed.");
            }
        }
    }
}
