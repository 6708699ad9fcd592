/*
 * Context menu keyed by entry name, each value describing one entry.
 */
using System.Collections.Generic;

namespace AldaTec.CopyMove.Models
{
	[System.Serializable]
	public class JSTreeMenu : Dictionary<string, JSTreeMenuItem>
	{
	}
}
