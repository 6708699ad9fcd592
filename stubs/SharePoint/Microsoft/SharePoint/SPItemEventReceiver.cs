// Stand-in for SharePoint Server 2013: the base of list item event receivers.
namespace Microsoft.SharePoint
{
    public class SPItemEventReceiver : SPEventReceiverBase
    {
    }
}
