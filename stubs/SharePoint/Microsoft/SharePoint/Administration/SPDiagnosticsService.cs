// Stand-in for SharePoint Server 2013: the farm's diagnostics logging service (ULS settings).
using System.IO;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The diagnostics service of the farm. Its log location is stored with the farm; by default it is
    /// the LOGS folder beside the farm file (the stand-in's server).
    /// </summary>
    public sealed class SPDiagnosticsService : SPService
    {
        [Persisted]
        private string logLocation;

        public SPDiagnosticsService()
        {
        }

        internal SPDiagnosticsService(SPFarm farm)
            : base("SPDiagnosticsService", farm)
        {
        }

        /// <summary>The diagnostics service of the local farm; it is created with its defaults when the farm has none yet.</summary>
        public static SPDiagnosticsService Local
        {
            get
            {
                SPFarm farm = SPFarm.Local;
                if (farm == null)
                {
                    return null;
                }

                SPDiagnosticsService service = farm.GetChild<SPDiagnosticsService>();
                if (service == null)
                {
                    service = new SPDiagnosticsService(farm);
                    service.Update();
                }

                return service;
            }
        }

        public string LogLocation
        {
            get
            {
                if (string.IsNullOrEmpty(this.logLocation))
                {
                    return Path.Combine(Path.GetDirectoryName(FarmStore.FilePath), "LOGS");
                }

                return this.logLocation;
            }
            set
            {
                this.logLocation = value;
            }
        }
    }
}
