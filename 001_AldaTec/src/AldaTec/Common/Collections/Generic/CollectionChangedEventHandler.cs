using System.Collections.Generic;

namespace AldaTec.Collections.Generic
{
	/// <summary>
	/// Event handler for collection changed events.
	/// </summary>
	public delegate void CollectionChangedEventHandler<T>(ICollection<T> sender, CollectionChangedEventArgs<T> args);
}
