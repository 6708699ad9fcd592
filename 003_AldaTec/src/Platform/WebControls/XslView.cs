/*
 * Renders data-bound rows as HTML by first serializing them to an XML string and then running an
 * XSL transform over it. A data source select calls back into Render, which writes each row as Row
 * and Col elements, optionally nested under RowGroup elements, and stores the text in contentXml.
 * RenderContents later loads the stylesheet named by XslLink and writes the transform's output.
 * That stylesheet is either the embedded Xml.xsl for the value XML or a file read from a
 * SharePoint site, and the compiled transform can be cached. Output therefore depends on binding
 * having run first.
 */
namespace AldaTec.Platform.WebControls
{
    using Microsoft.JScript;
    using Microsoft.SharePoint;
    using AldaTec.Collections;
    using AldaTec.Diagnostics;
    using System;
    using System.Collections;
    using System.Data;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Web;
    using System.Web.Caching;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Xml;
    using System.Xml.XPath;
    using System.Xml.Xsl;

    public class XslView : DataBoundControl
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(XslView).Name);

        /// <summary>
        /// Serialized row XML produced during binding and read by Transform. It stays null until a
        /// DataView has been bound.
        /// </summary>
        private string contentXml;
        private string groupByColumn;
        /// <summary>
        /// The default XML selects the embedded Xml.xsl stylesheet rather than a site file. An
        /// empty value suppresses all output.
        /// </summary>
        private string xslLink = "XML";
        /// <summary>
        /// Zero disables template caching. Any positive span caches the compiled transform with an
        /// absolute expiry of now plus this span.
        /// </summary>
        private TimeSpan xslCacheDuration = TimeSpan.Zero;

        public string XslLink
        {
            get { return xslLink; }
            set { xslLink = value; }
        }

        public TimeSpan XslCacheDuration
        {
            get { return xslCacheDuration; }
            set { xslCacheDuration = value; }
        }

        public string GroupByColumn
        {
            get { return groupByColumn; }
            set { groupByColumn = value; }
        }

        /// <summary>
        /// DataBinding is raised here only for binding through the DataSource property. With a
        /// DataSourceID it is raised inside the Render callback instead, so it fires once either
        /// way. Render is passed as the select callback and leads on to PerformDataBinding and the
        /// XML build.
        /// </summary>
        protected override void PerformSelect()
        {
            if (!IsBoundUsingDataSourceID)
            {
                OnDataBinding(EventArgs.Empty);
            }

            GetData().Select(CreateDataSourceSelectArguments(), Render);
            RequiresDataBinding = false;
            MarkAsDataBound();
            OnDataBound(EventArgs.Empty);
        }

        protected override void PerformDataBinding(IEnumerable retrievedData)
        {
            base.PerformDataBinding(retrievedData);
            // Only a DataView result is serialized. Any other enumerable leaves contentXml as it
            // was.
            if (retrievedData != null)
            {
                DataView data = retrievedData as DataView;
                if (data != null)
                {
                    Render(data);
                }
            }
        }

        protected sealed override void RenderContents(HtmlTextWriter output)
        {
            if (!string.IsNullOrEmpty(xslLink))
            {
                this.Transform(output, xslLink);
            }
        }

        /// <summary>
        /// Callback for the data source view's Select.
        /// </summary>
        private void Render(IEnumerable data)
        {
            if (IsBoundUsingDataSourceID)
            {
                OnDataBinding(EventArgs.Empty);
            }
            this.PerformDataBinding(data);
        }

        private void Render(DataView data)
        {
            StringBuilder buffer = null;
            try
            {
                // The buffer size is remembered per control in the page cache. For example, the
                // first render allocates 1024. If the XML comes out at 3000 characters, 3000 is
                // cached and the next render preallocates 3000. The cached value is replaced only
                // by a larger length.
                string cacheKey = "MaxXmlSize_" + UniqueID;
                int maxlength = 1024; // 1k
                object cachedValue = Page.Cache[cacheKey];
                if (cachedValue != null)
                {
                    maxlength = (int)cachedValue;
                }

                buffer = new StringBuilder(maxlength);
                XmlWriterSettings inputSettings = new XmlWriterSettings();
                // CheckCharacters makes the writer throw on characters that are invalid in XML, so
                // the transform never receives a document it cannot parse.
                inputSettings.CheckCharacters = true;
                // Indentation is added only when debug logging is on. It changes whitespace in
                // contentXml but not its elements.
                if (log.IsDebugEnabled)
                {
                    inputSettings.Indent = true;
                    inputSettings.IndentChars = "  ";
                }

                using (XmlWriter writer = XmlWriter.Create(buffer, inputSettings))
                {
                    this.Render(data, writer);
                }

                contentXml = buffer.ToString();

                if (contentXml.Length > maxlength)
                {
                    Page.Cache[cacheKey] = contentXml.Length; // cache size of output buffer
                }
            }
            catch (XmlException)
            {
                throw;
            }
        }

        private void Render(DataView data, XmlWriter writer)
        {
            writer.WriteStartElement("Rows");
            if (!string.IsNullOrEmpty(groupByColumn))
            {
                // this simple list is what it takes to compensate for the lack of support for select distinct.
                StringList rowGroups = new StringList();
                foreach (DataRowView row in data)
                {
                    // A database null comes back as DBNull rather than null, and its text is
                    // empty, so such rows gather in a group named by the empty string.
                    object groupItemObject = row[groupByColumn];
                    if (groupItemObject != null)
                    {
                        string groupItem = groupItemObject.ToString();
                        if (!rowGroups.Contains(groupItem))
                        {
                            rowGroups.Add(groupItem);
                        }
                    }
                }
                rowGroups.Sort();

                // Now order all our rows neatly into their respective groups
                foreach (string rowGroup in rowGroups)
                {
                    writer.WriteStartElement("RowGroup");
                    writer.WriteAttributeString("name", rowGroup);
                    foreach (DataRowView row in data)
                    {
                        object groupItemObject = row[groupByColumn];
                        if (groupItemObject != null && groupItemObject.ToString() == rowGroup)
                        {
                            this.Render(writer, row);
                        }
                    }
                    writer.WriteEndElement(); ;
                }
            }
            else
            {
                foreach (DataRowView row in data)
                {
                    this.Render(writer, row);
                }
            }
            writer.WriteEndElement();
        }

        private void Render(XmlWriter writer, DataRowView row)
        {
            writer.WriteStartElement("Row");

            // The Id column becomes the id attribute and is left out of the Col list, matched
            // case-insensitively.
            object id = row["Id"];
            if (id != null)
            {
                writer.WriteAttributeString("id", id.ToString());
            }

            foreach (DataColumn column in row.DataView.Table.Columns)
            {
                if (!column.ColumnName.Equals("id", StringComparison.OrdinalIgnoreCase))
                {
                    object value = row[column.ColumnName];

                    writer.WriteStartElement("Col");
                    writer.WriteAttributeString("name", column.ColumnName);
                    // Database nulls arrive as DBNull, so they get type DBNull and empty text.
                    // Only a real null leaves the Col without a type or text.
                    if (value != null)
                    {
                        writer.WriteAttributeString("type", value.GetType().Name);
                        // DateTime values get child elements in several formats instead of one
                        // text node.
                        if (value is DateTime)
                        {
                            this.Render(writer, (DateTime)value);
                        }
                        else
                        {
                            writer.WriteString(value.ToString());
                        }
                    }
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        private void Render(XmlWriter writer, DateTime value)
        {
            // The standard formats d, D, m, t and T follow the current culture. MonthDayYear uses
            // a fixed custom pattern with the full month name.
            writer.WriteStartElement("ShortDate");
            writer.WriteString(value.ToString("d"));
            writer.WriteEndElement();

            writer.WriteStartElement("LongDate");
            writer.WriteString(value.ToString("D"));
            writer.WriteEndElement();

            writer.WriteStartElement("MonthDay");
            writer.WriteString(value.ToString("m"));
            writer.WriteEndElement();

            writer.WriteStartElement("MonthDayYear");
            writer.WriteString(value.ToString("MMMM dd, yyyy"));
            writer.WriteEndElement();

            writer.WriteStartElement("ShortTime");
            writer.WriteString(value.ToString("t"));
            writer.WriteEndElement();

            writer.WriteStartElement("LongTime");
            writer.WriteString(value.ToString("T"));
            writer.WriteEndElement();
        }

        private void Transform(HtmlTextWriter output, string templateUrl)
        {
            try
            {
                XslCompiledTransform template = null;
                string templateCacheKey = null;
                // The cache key is the stylesheet URL, so controls that share a link share one
                // compiled transform.
                if (xslCacheDuration > TimeSpan.Zero)
                {
                    templateCacheKey = "XSL_" + templateUrl;
                    template = this.Page.Cache[templateCacheKey] as XslCompiledTransform;
                }

                if (template == null)
                {
                    if (templateUrl.Equals("XML", StringComparison.OrdinalIgnoreCase))
                    {
                        template = this.LoadXslTemplateFromResource("Xml.xsl");
                    }
                    else
                    {
                        // The site file is read under elevated privileges, so the current user's
                        // permissions do not limit access to the template.
                        SPSecurity.RunWithElevatedPrivileges(delegate
                        {
                            template = this.LoadXslTemplateFromSite(new BRIRERELUrl(templateUrl));
                        });
                    }

                    if (templateCacheKey != null)
                    {
                        Page.Cache.Insert(templateCacheKey, template, null, DateTime.Now + xslCacheDuration, Cache.NoSlidingExpiration);
                    }
                }

                // Without bound XML nothing is written, even if the template loaded.
                if (template != null && contentXml != null)
                {
                    XPathDocument xdoc = new XPathDocument(new XmlTextReader(new StringReader(contentXml)));
                    template.Transform(xdoc, null, output);
                }
            }
            catch (XsltException xsltEx)
            {
                // XSLT, XML and JScript errors are rewrapped in the control's own exception type.
                // Other exceptions pass through unchanged.
                throw new BRIRERELWebControlException(xsltEx.Message, xsltEx);
            }
            catch (XmlException xmlEx)
            {
                throw new BRIRERELWebControlException(xmlEx.Message, xmlEx);
            }
            catch (JScriptException jex)
            {
                throw new BRIRERELWebControlException("JScript Error: " + jex.Message, jex);
            }
            catch (NoContextException nex)
            {
                throw new BRIRERELWebControlException("JScript Error: " + nex.Message, nex);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private XslCompiledTransform LoadXslTemplateFromResource(string uri)
        {
            string transformerXml;
            // The resource name is the namespace prefix plus the file name, so Xml.xsl must be
            // embedded under that namespace path.
            using (Stream transformerStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("AldaTec.Platform.WebControls." + uri))
            {
                using (StreamReader reader = new StreamReader(transformerStream))
                {
                    transformerXml = reader.ReadToEnd();
                }
            }

            XslCompiledTransform template = new XslCompiledTransform();
            template.Load(new XmlTextReader(new StringReader(transformerXml)));
            return template;
        }

        /// <summary>
        /// Reader that rewrites the ~sitecollection and ~site tokens in node values to the current
        /// server-relative site collection and web URLs while the stylesheet is loaded.
        /// </summary>
        private class TranslatedXsltStream : XmlTextReader
        {
            internal TranslatedXsltStream(Stream stream)
                : base(stream)
            {
                // A null resolver stops the reader from fetching external DTDs or entities.
                XmlResolver = null;

                // Needs a current SharePoint context. A root URL of / becomes empty so that a
                // token followed by a slash does not yield a double slash. For example,
                // ~site/Style with web /sub gives /sub/Style, and with the root web it gives
                // /Style.
                customSite = SPContext.Current.Site.ServerRelativeUrl;
                if (customSite == "/")
                {
                    customSite = "";
                }

                customWeb = SPContext.Current.Web.ServerRelativeUrl;
                if (customWeb == "/")
                {
                    customWeb = "";
                }
            }

            private readonly string customSite;
            private readonly string customWeb;

            public override string Value
            {
                get
                {
                    // ~sitecollection is replaced first because ~site is its prefix. In the other
                    // order, ~sitecollection would become the web URL followed by collection.
                    return base.Value.Replace("~sitecollection", customSite).Replace("~site", customWeb);
                }
            }
        }

        private XslCompiledTransform LoadXslTemplateFromSite(BRIRERELUrl url)
        {
            try
            {
                XslCompiledTransform template = null;
                // Opens its own site and web from the template URL and disposes them after
                // loading. They are separate from the request's context objects.
                using (SPSite site = new SPSite(url.ToString()))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        // The item is looked up by the URL's CanonicalPath within that web.
                        SPFile templateFile = web.GetListItem(url.CanonicalPath).File;
                        if (templateFile != null)
                        {
                            template = new XslCompiledTransform();

                            byte[] fileBytes = templateFile.OpenBinary();
                            XsltSettings settings = new XsltSettings();
                            // document() may load further XML, but embedded script blocks are
                            // refused. Because Load is given a null resolver, xsl:import and
                            // xsl:include cannot be resolved.
                            settings.EnableDocumentFunction = true;
                            settings.EnableScript = false;

                            MemoryStream aspxTransformerStream = new MemoryStream(fileBytes);
                            template.Load(new TranslatedXsltStream(aspxTransformerStream), settings, null);
                        }
                    }
                }
                return template;
            }
            catch (FileNotFoundException fex)
            {
                // A missing template surfaces as the control's exception, with the URL in its
                // message.
                throw new BRIRERELWebControlException(string.Format("Could not find an XSL template @ {0}", url.ToString()), fex);
            }
        }
    }
}
