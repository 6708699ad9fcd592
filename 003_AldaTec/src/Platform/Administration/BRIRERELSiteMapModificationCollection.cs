/*
 * XML-serializable collection of sitemap modifications, filled either one entry at a time through
 * Add or all at once from XML text through CreateFrom. The root element name and namespace in the
 * XmlRoot attribute must match the ones CreateFrom passes to XmlSerializer, or stored text will
 * not deserialize.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using System.Xml;

using AldaTec.Platform.Configuration;
using AldaTec.Platform;

namespace AldaTec.Platform.Administration
{
  [XmlRoot("BRIRERELSiteMapModificationCollection",
    Namespace = "http://www.vendor.example/platform/administration",
    IsNullable = false)]
  [Serializable]
  public class BRIRERELSiteMapModificationCollection : ConfigurationElementCollection<BRIRERELSiteMapModification>
  {
    #region Constructors (1)

    public BRIRERELSiteMapModificationCollection()
    {
    }

    #endregion Constructors

    #region Methods (2)

    /// <summary>
    /// Builds one modification from the five values without checking them and appends it through
    /// the base collection's Add; an empty webApplicationId is kept and later means all Web
    /// applications of the chosen kind.
    /// </summary>
    public void Add(string webApplicationId, bool adminWebApplication, string path, string title, string url)
    {
      BRIRERELSiteMapModification modification = new BRIRERELSiteMapModification();
      modification.WebApplicationId = webApplicationId;
      modification.AdminWebApplication = adminWebApplication;
      modification.Path = path;
      modification.Title = title;
      modification.Url = url;
      this.Add(modification);
    }

    internal static BRIRERELSiteMapModificationCollection CreateFrom(string str)
    {
      try
      {
        XmlSerializer serializer = new XmlSerializer(
          typeof(BRIRERELSiteMapModificationCollection),
          "http://www.vendor.example/platform/administration");

        BRIRERELSiteMapModificationCollection settings;
        using (XmlTextReader xmlReader = new XmlTextReader(new StringReader(str)))
        {
          // The reader rejects DTDs and has no resolver, so the input cannot pull in external
          // entities or documents.
          xmlReader.DtdProcessing = DtdProcessing.Prohibit;
          xmlReader.XmlResolver = null;
          settings = (BRIRERELSiteMapModificationCollection)serializer.Deserialize(xmlReader);
        }

        return settings;
      }
      catch (InvalidOperationException ex)
      {
        // XmlSerializer reports malformed or mismatched XML as InvalidOperationException; it is
        // rethrown as XmlException with the original as inner exception, which is the type the job
        // definition's SiteMapModifications getter catches.
        throw new XmlException(ex.Message, ex);
      }
    }

    #endregion Methods
  }
}
