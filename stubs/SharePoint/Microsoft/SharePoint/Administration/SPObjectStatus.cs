// Stand-in for SharePoint Server 2013: the status of a persisted object.
namespace Microsoft.SharePoint.Administration
{
    public enum SPObjectStatus
    {
        Online = 0,
        Disabled = 1,
        Offline = 2,
        Unprovisioning = 3,
        Provisioning = 4,
        Upgrading = 5
    }
}
