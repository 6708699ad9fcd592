using System;
using System.Collections;
using System.Collections.Generic;

namespace AldaTec.Collections.Generic
{
	/// <summary>
	/// Strongly-typed <see cref="IList&lt;String&gt;"/> collection.
	/// </summary>
	public class StringList : List<string>
	{
		/// <summary>
		/// Initializes an empty <see cref="StringList"/>.
		/// </summary>
		public StringList() : base() {
		}

		/// <summary>
		/// Initializes an empty <see cref="StringList"/> with a given <paramref name="capacity"/>.
		/// </summary>
		/// <param name="capacity">The initial capacity.</param>
		public StringList(int capacity) : base(capacity) {
		}

	}
}
