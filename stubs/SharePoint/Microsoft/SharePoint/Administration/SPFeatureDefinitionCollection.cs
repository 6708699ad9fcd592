// Stand-in for SharePoint Server 2013: the feature definitions installed in the farm.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public class SPFeatureDefinitionCollection : IEnumerable<SPFeatureDefinition>
    {
        private readonly SPFarm farm;

        internal SPFeatureDefinitionCollection(SPFarm farm)
        {
            this.farm = farm;
        }

        public SPFeatureDefinition this[Guid featureId]
        {
            get { return this.farm.GetObject(featureId) as SPFeatureDefinition; }
        }

        public SPFeatureDefinition this[string name]
        {
            get { return this.farm.GetChild<SPFeatureDefinition>(name); }
        }

        /// <summary>
        /// Installs the feature whose manifest is the Feature.xml at <paramref name="relativePathToFeatureManifest"/>
        /// (a path to the file; its folder name is the feature's name) and calls its receiver's FeatureInstalled.
        /// </summary>
        public SPFeatureDefinition Add(string relativePathToFeatureManifest, Guid solutionId, bool force)
        {
            // solutionId is ignored and the path is resolved against the current directory, unlike
            // SharePoint, which takes it relative to its FEATURES folder and ties the feature to
            // that solution.
            string path = Path.GetFullPath(relativePathToFeatureManifest);
            XElement root = XDocument.Load(path).Root;
            XNamespace ns = root.Name.Namespace;
            Guid id = new Guid((string)root.Attribute("Id"));
            SPFeatureDefinition existing = this[id];
            if (existing != null)
            {
                if (!force)
                {
                    throw new SPException("A feature with ID " + id + " has already been installed in this farm.");
                }

                existing.Delete();
            }

            Dictionary<string, string> properties = new Dictionary<string, string>();
            XElement propertiesElement = root.Element(ns + "Properties");
            if (propertiesElement != null)
            {
                foreach (XElement property in propertiesElement.Elements(ns + "Property"))
                {
                    properties[(string)property.Attribute("Key")] = (string)property.Attribute("Value");
                }
            }

            SPFeatureScope scope = (SPFeatureScope)Enum.Parse(typeof(SPFeatureScope), (string)root.Attribute("Scope") ?? "Web", true);
            SPFeatureDefinition definition = new SPFeatureDefinition(
                id,
                Path.GetFileName(Path.GetDirectoryName(path)),
                this.farm,
                (string)root.Attribute("Title"),
                (string)root.Attribute("Description"),
                scope,
                (string)root.Attribute("ReceiverAssembly"),
                (string)root.Attribute("ReceiverClass"),
                Path.GetDirectoryName(path),
                properties);
            definition.version = (string)root.Attribute("Version");
            definition.Update();
            SPFeatureReceiver receiver = definition.CreateReceiver();
            if (receiver != null)
            {
                receiver.FeatureInstalled(new SPFeatureReceiverProperties(definition, null));
            }

            return definition;
        }

        /// <summary>Uninstalls the feature (its receiver's FeatureUninstalling is called first).</summary>
        public void Remove(Guid featureId, bool force)
        {
            SPFeatureDefinition definition = this[featureId];
            if (definition == null)
            {
                throw new SPException("The feature " + featureId + " is not installed in this farm.");
            }

            SPFeatureReceiver receiver = definition.CreateReceiver();
            if (receiver != null)
            {
                receiver.FeatureUninstalling(new SPFeatureReceiverProperties(definition, null));
            }

            definition.Delete();
        }

        public IEnumerator<SPFeatureDefinition> GetEnumerator()
        {
            return this.farm.GetChildren<SPFeatureDefinition>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
