using System;

namespace AldaTec.CopyMove.Models
{
    /// <summary>
    /// Indicates the tree menu items that are visible.
    /// </summary>
    [Flags]
    public enum JSTreeMenuMask
    {
        /// <summary>No action.</summary>
        None = 0,

        /// <summary>Add to item is visible</summary>
        Add = 1,

        /// <summary>Remove from item is visible</summary>
        Remove = 2,

        /// <summary>New folder is visible</summary>
        NewFolder = 32,

        /// <summary>New folder with dialig is visible</summary>
        NewFolderDialog = 64,

        /// <summary>New document set is visible</summary>
        NewDocumentSet = 128,

        /// <summary>New document set with dialog is visible</summary>
        NewDocumentSetDialog = 256,

        /// <summary>Sort by name is visible</summary>
        SortByName = 512,

        /// <summary>Sort by title is visible</summary>
        SortByTitle = 1024,

        /// <summary>Sort by modified date is visible</summary>
        SortByModifiedDate = 2048,

        /// <summary>Search is visible</summary>
        Search = 16384
    }
}
