// Stand-in for SharePoint Server 2013: the elements (Elements.xml) of the features active where a request is.
namespace Microsoft.SharePoint.StandIn
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Reads the element manifests of the features active on the farm, the web application, the
    /// site collection and the web of the context, as SharePoint does for custom actions and
    /// delegate controls.
    /// </summary>
    internal static class FeatureElements
    {
        internal static readonly XNamespace Ns = "http://schemas.microsoft.com/sharepoint/";

        internal static IEnumerable<XElement> Active(SPContext context)
        {
            var features = new List<SPFeature>();
            features.AddRange(SPWebService.ContentService.Features);
            if (context != null)
            {
                features.AddRange(context.Site.WebApplication.Features);
                features.AddRange(context.Site.Features);
                features.AddRange(context.Web.Features);
            }

            foreach (SPFeature feature in features)
            {
                SPFeatureDefinition definition = feature.Definition;
                if (definition == null || string.IsNullOrEmpty(definition.RootDirectory))
                {
                    continue;
                }

                string featureXml = Path.Combine(definition.RootDirectory, "Feature.xml");
                if (!File.Exists(featureXml))
                {
                    continue;
                }

                foreach (XElement manifest in XDocument.Load(featureXml).Descendants(Ns + "ElementManifest"))
                {
                    string path = Path.Combine(definition.RootDirectory, (string)manifest.Attribute("Location"));
                    if (File.Exists(path))
                    {
                        foreach (XElement element in XDocument.Load(path).Root.Elements())
                        {
                            yield return element;
                        }
                    }
                }
            }
        }

        /// <summary>The custom actions of a location that apply to the list (by RegistrationId) or to any.</summary>
        internal static IEnumerable<XElement> CustomActions(SPContext context, string location, SPList list)
        {
            return Active(context).Where(e => e.Name == Ns + "CustomAction"
                && string.Equals((string)e.Attribute("Location"), location, StringComparison.OrdinalIgnoreCase)
                && (e.Attribute("RegistrationId") == null || (list != null && (string)e.Attribute("RegistrationId") == ((int)list.BaseTemplate).ToString())))
                .OrderBy(e => (int?)e.Attribute("Sequence") ?? 0);
        }

        /// <summary>A control named by ControlClass and ControlAssembly.</summary>
        internal static System.Web.UI.Control CreateControl(XElement element)
        {
            string assembly = (string)element.Attribute("ControlAssembly");
            string type = (string)element.Attribute("ControlClass");
            if (string.IsNullOrEmpty(type))
            {
                return null;
            }

            Type controlType = Type.GetType(type + (string.IsNullOrEmpty(assembly) ? string.Empty : ", " + assembly), true);
            return (System.Web.UI.Control)Activator.CreateInstance(controlType);
        }
    }
}
