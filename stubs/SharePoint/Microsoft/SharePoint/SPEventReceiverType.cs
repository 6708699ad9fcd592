// Stand-in for SharePoint Server 2013: the events a receiver handles.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// Only item, field and list events are listed; SharePoint's enum also has site, web, e-mail
    /// and other events.
    /// </summary>
    public enum SPEventReceiverType
    {
        InvalidReceiver = -1,
        ItemAdding = 1,
        ItemUpdating = 2,
        ItemDeleting = 3,
        ItemCheckingIn = 4,
        ItemCheckingOut = 5,
        ItemUncheckingOut = 6,
        ItemAttachmentAdding = 7,
        ItemAttachmentDeleting = 8,
        ItemFileMoving = 9,
        ItemVersionDeleting = 11,
        FieldAdding = 101,
        FieldUpdating = 102,
        FieldDeleting = 103,
        ListAdding = 104,
        ListDeleting = 105,
        ItemAdded = 10001,
        ItemUpdated = 10002,
        ItemDeleted = 10003,
        ItemCheckedIn = 10004,
        ItemCheckedOut = 10005,
        ItemUncheckedOut = 10006,
        ItemAttachmentAdded = 10007,
        ItemAttachmentDeleted = 10008,
        ItemFileMoved = 10009,
        ItemFileConverted = 10010,
        ItemVersionDeleted = 10011,
        FieldAdded = 10101,
        FieldUpdated = 10102,
        FieldDeleted = 10103,
        ListAdded = 10104,
        ListDeleted = 10105
    }
}
