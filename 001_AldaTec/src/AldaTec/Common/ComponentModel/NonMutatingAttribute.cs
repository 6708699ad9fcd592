using System;

namespace AldaTec.ComponentModel
{
	/// <summary>
	/// Marks a method that should be ignored when checking for dirty elements
	/// (i.e. mutating method when try modifying a frozen element).
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	[Serializable]
	public sealed class NonMutatingAttribute : Attribute {
	}
}
