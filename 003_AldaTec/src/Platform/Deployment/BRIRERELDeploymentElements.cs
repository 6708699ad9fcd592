/*
 * Flags enum whose bits pick which element kinds get packaged; callers combine them with bitwise
 * OR and test a kind with AND, and the alias members below reuse the same bits.
 */
using System;

namespace AldaTec.Platform.Deployment
{
    /// <summary>
    /// Определяет, какие элементы будут пакетированы.
    /// </summary>
    [Flags]
    public enum BRIRERELDeploymentElements
    {
        /// <summary>
        /// -1 sets all 32 bits, so it also covers any bit that has no name here.
        /// </summary>
        FullMask = -1,
        EmptyMask = 0,
        None = EmptyMask,
        Sites = 0x00000001,
        SiteColumns = 0x00000002,
        SiteContentTypes = 0x00000004,
        SiteFeatures = 0x00000008,
        SiteUsers = 0x00000010,
        SiteGroups = 0x00000020,
        SiteSettings = 0x00000040,
        Webs = 0x00000080,
        WebFeatures = 0x00000100,
        WebRoleDefinitions = 0x00000200,
        WebRoleAssignments = 0x00000400,
        WebProperties = 0x00000800,
        WebNavigation = 0x00001000,
        Catalogs = 0x00002000,
        Lists = 0x00004000,
        ListViews = 0x00008000,
        ListContentTypes = 0x00010000,
        ListRoleAssignments = 0x00020000,
        Folders = 0x00040000,
        Files = 0x00080000,
        FormFiles = 0x00100000,
        ListItems = 0x00200000,
        ListItemAttachments = 0x00400000,
        ListItemRoleAssignments = 0x00800000,
        WebParts = 0x01000000,
        EventReceivers = 0x02000000,

        // Names the callers use for the elements above and for groups of them.
        ListItemData = ListItems,
        /// <summary>
        /// An alias shares its bit with the original, so selecting Documents also selects Files and
        /// ListItemFiles, and a test cannot tell them apart.
        /// </summary>
        ListItemFiles = Files,
        Documents = Files,
        Attachments = ListItemAttachments,
        ListItemAttachment = ListItemAttachments,
        ListItemContent = ListItems,
        ListItemDisplayFormUrl = FormFiles,
        ListItemEditFormUrl = FormFiles,
        /// <summary>
        /// Six bits together: 0x10|0x20|0x200|0x400|0x20000|0x800000 = 0x00820630.
        /// </summary>
        Security = SiteUsers | SiteGroups | WebRoleDefinitions | WebRoleAssignments | ListRoleAssignments | ListItemRoleAssignments,
        /// <summary>
        /// Equals 0x0000394E, which leaves out Sites, Webs and Lists themselves.
        /// </summary>
        SiteInventory = SiteColumns | SiteContentTypes | SiteFeatures | SiteSettings | WebFeatures | WebProperties | WebNavigation | Catalogs
    }
}
