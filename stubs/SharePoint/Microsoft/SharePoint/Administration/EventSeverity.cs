// Stand-in for SharePoint Server 2013: the levels of the event log.
namespace Microsoft.SharePoint.Administration
{
    public enum EventSeverity
    {
        None = 0,
        ErrorServiceUnavailable = 10,
        ErrorSecurityBreach = 20,
        ErrorCritical = 30,
        Error = 40,
        Warning = 50,
        FailureAudit = 60,
        SuccessAudit = 70,
        Information = 80,
        Success = 90,
        Verbose = 100
    }
}
