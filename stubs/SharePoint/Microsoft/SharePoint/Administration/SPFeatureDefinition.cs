// Stand-in for SharePoint Server 2013: an installed feature definition (read from its Feature.xml).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>A feature installed in the farm: its id, title, scope, receiver class and properties.</summary>
    public class SPFeatureDefinition : SPPersistedObject
    {
        [Persisted]
        private string displayName;

        [Persisted]
        private string description;

        [Persisted]
        private SPFeatureScope scope;

        [Persisted]
        private string receiverAssembly;

        [Persisted]
        private string receiverClass;

        [Persisted]
        private string rootDirectory;

        [Persisted]
        private Dictionary<string, string> properties;

        [Persisted]
        internal string version;

        public SPFeatureDefinition()
        {
        }

        internal SPFeatureDefinition(Guid id, string name, SPFarm farm, string displayName, string description, SPFeatureScope scope, string receiverAssembly, string receiverClass, string rootDirectory, Dictionary<string, string> properties)
            : base(name, farm, id)
        {
            this.displayName = displayName;
            this.description = description;
            this.scope = scope;
            this.receiverAssembly = receiverAssembly;
            this.receiverClass = receiverClass;
            this.rootDirectory = rootDirectory;
            this.properties = properties;
        }

        public override string DisplayName
        {
            get { return this.displayName ?? this.Name; }
        }

        public string Description
        {
            get { return this.description ?? string.Empty; }
        }

        /// <summary>The version Feature.xml gives (its Version attribute; 0.0.0.0 without one).</summary>
        public Version Version
        {
            get { return string.IsNullOrEmpty(this.version) ? new Version(0, 0, 0, 0) : new Version(this.version); }
        }

        public SPFeatureScope Scope
        {
            get { return this.scope; }
        }

        public string ReceiverAssembly
        {
            get { return this.receiverAssembly; }
        }

        public string ReceiverClass
        {
            get { return this.receiverClass; }
        }

        public string RootDirectory
        {
            get { return this.rootDirectory; }
        }

        public SPFeaturePropertyCollection Properties
        {
            get { return new SPFeaturePropertyCollection(this.properties ?? new Dictionary<string, string>()); }
        }

        /// <summary>An instance of the feature's receiver class, or null when the feature has none.</summary>
        internal SPFeatureReceiver CreateReceiver()
        {
            if (string.IsNullOrEmpty(this.receiverClass))
            {
                return null;
            }

            // The receiver assembly is named strongly in Feature.xml; it is loaded by its simple name.
            string simpleName = new AssemblyName(this.receiverAssembly).Name;
            Type type = Assembly.Load(simpleName).GetType(this.receiverClass, true);
            return (SPFeatureReceiver)Activator.CreateInstance(type);
        }
    }
}
