/*
 * Dictionary of IElement values keyed by Guid; the capacity constructor presizes storage.
 */
using System;
using System.Collections.Generic;

namespace AldaTec.ComponentModel
{
	public class ElementDictionary : Dictionary<Guid, IElement>
	{
		public ElementDictionary()
		{
		}

		public ElementDictionary(int capacity) : base(capacity)
		{
		}
	}
}
