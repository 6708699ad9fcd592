// Stand-in for SharePoint Server 2013: the farm (its configuration database is the farm file).
//
// STAND-IN-ONLY ENTRY (creating a farm is the host's job, not SharePoint's object model):
//   SPFarm farm = SPFarm.Create(path);   // sets SPFARM_FILE of this process to path and writes a new farm
//       there: this server, the content web service (SPWebService.ContentService), the administration web
//       service (SPWebService.AdministrationService) and the timer service (farm.TimerService).
//   SPWebApplication app = SPWebApplication.Create(SPWebService.ContentService, "Name", new Uri("http://localhost:8080/"), iisPath);
//       (iisPath: the folder holding the web.config the application is served with; ApplyWebConfigModifications edits it)
//   SPSite site = app.Sites.Add("/", "Title", "", 1033, "STS#0", "SHAREPOINT\\system", "System Account", "");
//       ("STS#0": a team site whose root web holds the document library "Shared Documents")
//   SPTimerService.RunDueJobs(DateTime.Now)  // runs the job definitions that are due, as the timer service does
// Every other process finds the farm through the same setting: the environment variable SPFARM_FILE,
// else the appSetting SPFarmFile of its (web.)config. SPFarm.Local is null when there is no farm file.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>The farm: root of every persisted object.</summary>
    public sealed class SPFarm : SPPersistedObject
    {
        public SPFarm()
        {
        }

        private SPFarm(Guid id)
            : base(string.Empty, null, id)
        {
        }

        /// <summary>Raised in this process after a persisted object was added, updated or deleted.</summary>
        public static event EventHandler<SPConfigurationChangeEventArgs> ObjectChanged;

        internal static void RaiseObjectChanged(SPPersistedObject value, SPConfigurationChangeType changeType)
        {
            EventHandler<SPConfigurationChangeEventArgs> handler = ObjectChanged;
            if (handler != null)
            {
                handler(null, new SPConfigurationChangeEventArgs(value.Id, value.GetType(), changeType));
            }
        }

        /// <summary>The farm this server is joined to, read from the farm file; null when there is none.</summary>
        public static SPFarm Local
        {
            get
            {
                FarmData farm = FarmStore.Data;
                return farm == null ? null : (SPFarm)Materialize(farm.Id);
            }
        }

        /// <summary>STAND-IN ONLY: names <paramref name="path"/> as this process's farm file (SPFARM_FILE) and writes a new farm there.</summary>
        public static SPFarm Create(string path)
        {
            path = System.IO.Path.GetFullPath(path);
            Environment.SetEnvironmentVariable(FarmStore.EnvironmentVariable, path);
            FarmData data = new FarmData { Id = Guid.NewGuid() };
            FarmStore.Create(path, data);

            SPFarm farm = new SPFarm(data.Id);
            farm.Update();
            new SPServer(Environment.MachineName, farm) { Role = SPServerRole.SingleServer }.Update();
            new SPWebService(string.Empty, farm).Update();
            new SPWebService(SPWebService.AdministrationServiceName, farm).Update();
            new SPTimerService(farm).Update();
            return Local;
        }

        public override string DisplayName
        {
            get { return "SharePoint_Config"; }
        }

        public SPServerCollection Servers
        {
            get { return new SPServerCollection(this.GetChildren<SPServer>()); }
        }

        public SPServiceCollection Services
        {
            get { return new SPServiceCollection(this.GetChildren<SPService>()); }
        }

        public SPTimerService TimerService
        {
            get { return this.GetChild<SPTimerService>(); }
        }

        public SPFeatureDefinitionCollection FeatureDefinitions
        {
            get { return new SPFeatureDefinitionCollection(this); }
        }

        public SPPersistedObject GetObject(Guid id)
        {
            return Materialize(id);
        }

        /// <summary>The object of the given type stored under the parent with the given name; null when there is none.</summary>
        public SPPersistedObject GetObject(string name, Guid parentId, Type type)
        {
            FarmData farm = FarmStore.Data;
            if (farm == null)
            {
                return null;
            }

            string typeName = StoredTypeName(type);
            PersistedObjectData record = farm.Objects.FirstOrDefault(o => o.ParentId == parentId && o.TypeName == typeName && string.Equals(o.Name, name, StringComparison.OrdinalIgnoreCase));
            return record == null ? null : Materialize(record.Id);
        }

        public bool CurrentUserIsAdministrator()
        {
            // The farm administrators are the system account and the account the farm's processes run as.
            string login = Principals.CurrentLoginName;
            return Principals.IsSystemAccount(login) || string.Equals(login, Environment.UserDomainName + "\\" + Environment.UserName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
