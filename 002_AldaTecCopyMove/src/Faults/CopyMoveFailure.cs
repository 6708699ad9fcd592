/*
 * An exception type deriving from CopyMoveException whose constructors only forward their
 * arguments to the matching base constructor, adding no state.
 */
using System;
using System.Runtime.CompilerServices;
using AldaTec.CopyMove;

namespace Faults
{
	internal class CopyMoveFailure : CopyMoveException
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CopyMoveFailure()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CopyMoveFailure(string message) : base(message)
		{
		}

		/// <summary>
		/// Passing innerException on keeps the underlying cause reachable.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CopyMoveFailure(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
