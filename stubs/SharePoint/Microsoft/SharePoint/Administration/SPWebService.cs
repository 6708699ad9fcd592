// Stand-in for SharePoint Server 2013: the web service holding web applications (content or Central Administration).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>The content service (ContentService) or the Central Administration service (AdministrationService).</summary>
    public class SPWebService : SPService
    {
        internal const string AdministrationServiceName = "WSS_Administration";

        [Persisted]
        private List<SPWebConfigModification> modifications;

        [Persisted]
        private List<Guid> features = new List<Guid>();

        public SPWebService()
        {
        }

        public SPWebService(string name, SPFarm farm)
            : base(name, farm)
        {
        }

        /// <summary>The service of the content web applications.</summary>
        public static SPWebService ContentService
        {
            get
            {
                SPFarm farm = SPFarm.Local;
                return farm == null ? null : farm.Services.OfType<SPWebService>().FirstOrDefault(s => s.Name != AdministrationServiceName);
            }
        }

        /// <summary>The service of the Central Administration web application.</summary>
        public static SPWebService AdministrationService
        {
            get
            {
                SPFarm farm = SPFarm.Local;
                return farm == null ? null : farm.Services.OfType<SPWebService>().FirstOrDefault(s => s.Name == AdministrationServiceName);
            }
        }

        public SPWebApplicationCollection WebApplications
        {
            get { return new SPWebApplicationCollection(this.GetChildren<SPWebApplication>()); }
        }

        /// <summary>The web.config modifications stored for the service's web applications; ApplyWebConfigModifications writes them.</summary>
        public Collection<SPWebConfigModification> WebConfigModifications
        {
            get { return new ModificationList(this.modifications ?? (this.modifications = new List<SPWebConfigModification>())); }
        }

        public SPFeatureCollection Features
        {
            get { return new SPFeatureCollection(this, o => ((SPWebService)o).features); }
        }

        /// <summary>Writes the stored modifications of the service and of each web application into the web.config of every web application.</summary>
        public void ApplyWebConfigModifications()
        {
            foreach (SPWebApplication application in this.WebApplications)
            {
                application.ApplyWebConfigModifications(this.WebConfigModifications.Concat(application.WebConfigModifications).ToList());
            }
        }

        private sealed class ModificationList : Collection<SPWebConfigModification>
        {
            public ModificationList(IList<SPWebConfigModification> list)
                : base(list)
            {
            }
        }
    }
}
