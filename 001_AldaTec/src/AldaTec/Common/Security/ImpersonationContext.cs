using System.Runtime.CompilerServices;

namespace AldaTec.Security
{
	/// <summary>
	/// Describes a context in which to impersonate the call.
	/// </summary>
	public enum ImpersonationContext
	{
		/// <summary>
		/// Runs the code under the none impersonation.
		/// </summary>
		None,
		/// <summary>
		/// Runs the code under the process identity.
		/// </summary>
		Self,
		/// <summary>
		/// Runs the code under the current identity.
		/// </summary>
		Identity
	}
}
