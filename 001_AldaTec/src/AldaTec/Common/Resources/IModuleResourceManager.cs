using System.Globalization;

namespace AldaTec.Common.Resources
{
	/// <summary>
	/// Common resource manager for a module.
	/// </summary>
	public interface IModuleResourceManager
	{
		/// <summary>
		/// Gets the string resource for the specified name.
		/// </summary>
		string GetString(string name);
		/// <summary>
		/// Gets the string resource for the specified name.
		/// </summary>
		string GetString(string name, CultureInfo culture);
	}
}
