/*
 * Declares an internal attribute whose constructor accepts a string and ignores it.
 */
namespace AldaTec.Platform
{
	internal class AssemblyInfoAttribute : System.Attribute
	{
		public AssemblyInfoAttribute (string str)
		{
		}
	}
}
