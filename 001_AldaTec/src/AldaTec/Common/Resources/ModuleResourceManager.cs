using System.Resources;
using System.Globalization;
using System.Reflection;

namespace AldaTec.Common.Resources
{
    /// <summary>
    /// Defines a strongly typed resource manager for modular applications.
    /// </summary>
    /// <remarks>
    /// <para>This resource manager provides access to string resources
    /// embedded in a managed module assembly.</para>
    /// </remarks>
    public class ModuleResourceManager : IModuleResourceManager
    {
        private readonly ResourceManager resourceManager;

        /// <summary>
        /// Creates a new ModuleResourceManager.
        /// </summary>
        /// <param name="assembly">The assembly where the specified resource co-resides.</param>
        /// <param name="resourceName">The base name of the resource.</param>
        public ModuleResourceManager(Assembly assembly, string resourceName)
        {
            // Nothing is loaded here. A missing resource file shows up only when GetString is
            // first called.
            resourceManager = new ResourceManager(resourceName, assembly);
        }

        /// <summary>
        /// Creates a new ModuleResourceManager based on the Strings resource located
        /// in the specified module.
        /// </summary>
        /// <param name="assembly">The assembly where the specified resource co-resides.</param>
        public ModuleResourceManager(Assembly assembly)
        {
            // An assembly named "MyModule" uses the base name "MyModule.Strings".
            string baseName = assembly.GetName().Name + ".Strings";
            this.resourceManager = new ResourceManager(baseName, assembly);
        }

        /// <summary>
        /// Retrieves a string from the local resource manager.
        /// </summary>
        /// <param name="name">The name of the string.</param>
        /// <returns>The string, or null if it does not exist.</returns>
        public string GetString(string name)
        {
            // Uses the current UI culture and returns null when the name is not found.
            string s = this.resourceManager.GetString(name);
            return s;
        }


        /// <summary>
        /// Retrieves a string from the local resource manager.
        /// </summary>
        /// <param name="name">The name of the string.</param>
        /// <param name="culture">The culture to look the string up for.</param>
        /// <returns>The string, or null if it does not exist.</returns>
        public string GetString(string name, CultureInfo culture)
        {
            // A null culture makes ResourceManager fall back to the current UI culture.
            string s = this.resourceManager.GetString(name, culture);
            return s;
        }
    }
}
