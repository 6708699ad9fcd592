// Stand-in for SharePoint Server 2013: a content database of a web application (its site collections live in the farm file).
using System;
using System.Linq;
using Microsoft.SharePoint.StandIn;

namespace Microsoft.SharePoint.Administration
{
    public class SPContentDatabase : SPPersistedObject
    {
        public SPContentDatabase()
        {
        }

        internal SPContentDatabase(string name, SPWebApplication application)
            : base(name, application)
        {
        }

        public SPWebApplication WebApplication
        {
            get { return (SPWebApplication)this.Parent; }
        }

        /// <summary>The content database's "connection": the farm file it lives in.</summary>
        public string DatabaseConnectionString
        {
            get { return "Data Source=" + FarmStore.FilePath + ";Initial Catalog=" + this.Name + ";Connect Timeout=1"; }
        }

        /// <summary>The change token of the database's latest change.</summary>
        public SPChangeToken CurrentChangeToken
        {
            get { return SPChangeCollection.Current(this.Log, SPChangeCollection.CollectionScope.ContentDB, this.Id); }
        }

        public SPChangeCollection GetChanges(SPChangeQuery query)
        {
            return SPChangeCollection.Read(this.Log, query, SPChangeCollection.CollectionScope.ContentDB, this.Id);
        }

        public SPChangeCollection GetChanges(SPChangeToken changeToken)
        {
            return this.GetChanges(new SPChangeQuery(true, true) { ChangeTokenStart = changeToken });
        }

        private System.Collections.Generic.IEnumerable<ChangeData> Log
        {
            get { return FarmStore.Data.Sites.Where(s => s.ContentDatabaseId == this.Id).SelectMany(s => s.Changes).ToList(); }
        }

        public SPSiteCollection Sites
        {
            get { return new SPSiteCollection(this.WebApplication, this.Id); }
        }
    }
}
