// Stand-in for SharePoint Server 2013: the IIS application pool a web application runs in.
namespace Microsoft.SharePoint.Administration
{
    public class SPApplicationPool
    {
        internal SPApplicationPool(string name, string username)
        {
            this.Name = name;
            this.Username = username;
        }

        public string Name { get; private set; }

        /// <summary>The account the pool's process runs as.</summary>
        public string Username { get; private set; }
    }
}
