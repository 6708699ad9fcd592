// Stand-in for SharePoint Server 2013: SharePoint's own diagnostics logging service.
namespace Microsoft.SharePoint.Administration
{
    public sealed class SPDiagnosticsService : SPDiagnosticsServiceBase
    {
        public SPDiagnosticsService()
        {
        }

        public static SPDiagnosticsService Local
        {
            get { return GetLocal<SPDiagnosticsService>(); }
        }
    }
}
