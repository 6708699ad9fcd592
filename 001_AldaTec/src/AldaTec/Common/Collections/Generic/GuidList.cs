using System;
using System.Collections;
using System.Collections.Generic;

namespace AldaTec.Collections.Generic
{
	/// <summary>
	/// Strongly-typed <see cref="IList&lt;Guid&gt;"/> collection.
	/// </summary>
	public class GuidList : List<Guid>
	{
		/// <summary>
		/// Initializes an empty <see cref="GuidList"/>.
		/// </summary>
		public GuidList() : base() {
		}
	}
}
