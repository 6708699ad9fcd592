using System.Collections.Generic;

namespace AldaTec.Collections.Generic
{
	/// <summary>
	/// Event handler for list changed events.
	/// </summary>
	public delegate void ListChangedEventHandler<T>(IList<T> sender, ListChangedEventArgs<T> args);
}
