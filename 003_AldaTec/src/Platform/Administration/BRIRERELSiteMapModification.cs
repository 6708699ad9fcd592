/*
 * Holds one site map change: the target web application, given as an id or by the admin flag, plus
 * the entry's path, title and url. XmlSerializer attributes map these to XML, and every setter
 * runs the base class's freeze check before it writes.
 */
using System;
using AldaTec.Platform.Configuration;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;

namespace AldaTec.Platform.Administration
{
    /// <summary>
    /// The id and admin flag are serialized as XML attributes, while Path, Title and Url become
    /// child elements in this namespace.
    /// </summary>
    [Serializable()]
    [XmlRoot(ElementName = "BRIRERELSiteMapModification", Namespace = "http://www.aldatec.example/platform/administration", IsNullable = false)]
    public class BRIRERELSiteMapModification : ConfigurationElement
    {
        /// <summary>
        /// Fields start null or false, so a new element names no web application and no entry until
        /// the setters are called.
        /// </summary>
        private string webApplicationId = null;
        private bool adminWebApplication = false;
        private string path = null;
        private string title = null;
        private string url = null;

        /// <summary>
        /// The public parameterless constructor is what XmlSerializer uses to create the object
        /// before it sets the properties.
        /// </summary>
        public BRIRERELSiteMapModification()
        {
        }

        [XmlAttribute(AttributeName = "webAppId")]
        public string WebApplicationId
        {
            get { return webApplicationId; }
            // FailIfFrozen runs before the assignment, so if it throws, the old value is kept.
            set { FailIfFrozen(); webApplicationId = value; }
        }

        [XmlAttribute(AttributeName = "adminWebApp")]
        public bool AdminWebApplication
        {
            get { return adminWebApplication; }
            set { FailIfFrozen(); adminWebApplication = value; }
        }

        [XmlElement(ElementName = "Path")]
        public string Path
        {
            get { return path; }
            set { FailIfFrozen(); path = value; }
        }

        [XmlElement(ElementName = "Title")]
        public string Title
        {
            get { return title; }
            set { FailIfFrozen(); title = value; }
        }

        [XmlElement(ElementName = "Url")]
        public string Url
        {
            get { return url; }
            set { FailIfFrozen(); url = value; }
        }
    }
}
