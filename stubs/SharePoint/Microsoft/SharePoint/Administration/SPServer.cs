// Stand-in for SharePoint Server 2013: a server of the farm.
using System;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>A server joined to the farm; its Name is the machine name.</summary>
    public class SPServer : SPPersistedObject
    {
        [Persisted]
        private SPServerRole role;

        public SPServer()
        {
        }

        internal SPServer(string name, SPFarm farm)
            : base(name, farm)
        {
        }

        /// <summary>This machine, when it is a server of the local farm.</summary>
        public static SPServer Local
        {
            get
            {
                SPFarm farm = SPFarm.Local;
                return farm == null ? null : farm.Servers.FirstOrDefault(s => string.Equals(s.Name, Environment.MachineName, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>The role of this machine in the local farm (Invalid when it is no server of it).</summary>
        public static SPServerRole LocalServerRole
        {
            get
            {
                SPServer local = Local;
                return local == null ? SPServerRole.Invalid : local.Role;
            }
        }

        public SPServerRole Role
        {
            get { return this.role; }
            set { this.role = value; }
        }
    }
}
