/*
 * A subtype of CopyMoveFailure, so catching CopyMoveFailure or CopyMoveException also catches it;
 * it has no inner-exception constructor.
 */
using System.Runtime.CompilerServices;
using Faults;

namespace FaultVariants
{
	internal class RecoverableCopyMoveFailure : CopyMoveFailure
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public RecoverableCopyMoveFailure()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RecoverableCopyMoveFailure(string message) : base(message)
		{
		}
	}
}
