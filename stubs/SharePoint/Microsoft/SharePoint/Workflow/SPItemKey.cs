// Stand-in for SharePoint Server 2013: the key of the list item a workflow action works on.
using System;

namespace Microsoft.SharePoint.Workflow
{
    /// <summary>Identifies a list item by its ID (what SharePoint Designer binds to an action's ListItem).</summary>
    [Serializable]
    public sealed class SPItemKey
    {
        public SPItemKey(int id)
        {
            this.Id = id;
        }

        public int Id { get; private set; }
    }
}
