using System;
using System.Collections;
using System.Collections.Generic;

namespace AldaTec.Collections.Generic
{
	/// <summary>
	/// Strongly-typed <see cref="IList&lt;Int32&gt;"/> collection.
	/// </summary>
	public class IntList : List<int>
	{
		/// <summary>
		/// Initializes an empty <see cref="IntList"/>.
		/// </summary>
		public IntList() : base() {
		}
	}
}
