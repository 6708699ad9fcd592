/*
 * Records one installation, made up of a product code, a time stamp and a version string. All
 * three are serialized as child elements of InstallEvent, and each setter first runs the base
 * class's freeze check.
 */
using System;
using AldaTec.Platform.Configuration;
using System.Xml.Serialization;

namespace AldaTec.Platform.Configuration
{
    [Serializable()]
    [XmlRoot(ElementName = "InstallEvent", Namespace = "http://www.aldatec.example/platform", IsNullable = false)]
    public class InstallEvent : ConfigurationElement
    {
        /// <summary>
        /// Before any set, productCode is 0, installTimeStamp is DateTime.MinValue and version is
        /// null.
        /// </summary>
        private int productCode;
        private DateTime installTimeStamp;
        private string version;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to build instances when it reads XML.
        /// </summary>
        public InstallEvent()
        {
        }

        [XmlElement(ElementName = "ProductCode")]
        public int ProductCode
        {
            get { return productCode; }
            set { FailIfFrozen(); productCode = value; }
        }

        [XmlElement(ElementName = "InstallTimeStamp")]
        public DateTime InstallTimeStamp
        {
            get { return installTimeStamp; }
            set { FailIfFrozen(); installTimeStamp = value; }
        }

        [XmlElement(ElementName = "Version")]
        public string Version
        {
            get { return version; }
            set { FailIfFrozen(); version = value; }
        }
    }
}
