// Stand-in for SharePoint Server 2013: a farm-wide service (web service, timer service …).
namespace Microsoft.SharePoint.Administration
{
    /// <summary>A service of the farm; job definitions can be stored under it.</summary>
    public class SPService : SPPersistedObject
    {
        public SPService()
        {
        }

        public SPService(string name, SPFarm farm)
            : base(name, farm)
        {
        }

        public SPJobDefinitionCollection JobDefinitions
        {
            get { return new SPJobDefinitionCollection(this.GetChildren<SPJobDefinition>()); }
        }
    }
}
