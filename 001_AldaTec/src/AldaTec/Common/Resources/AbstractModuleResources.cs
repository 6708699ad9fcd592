using System;

namespace AldaTec.Common.Resources
{
    /// <summary>Base class for the resources of a module.</summary>
    public abstract class AbstractModuleResources
    {
        private IModuleResourceManager resources;

        /// <summary>Initializes an instance of this class with the resources of the assembly of the given type.</summary>
        protected AbstractModuleResources(Type type)
        {
            // Strings are looked up in the assembly that defines the given type, not in the
            // caller's assembly.
            resources = new ModuleResourceManager(type.Assembly);
        }

        /// <summary>The resource manager of the module.</summary>
        public IModuleResourceManager Resources
        {
            get
            {
                return resources;
            }
            // Replacing the manager affects every later lookup through this instance.
            set
            {
                resources = value;
            }
        }
    }
}
