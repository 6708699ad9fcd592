// Stand-in for SharePoint Server 2013: a member (user or group) with its id.
namespace Microsoft.SharePoint
{
    public abstract class SPMember
    {
        private readonly int id;

        internal SPMember(int id)
        {
            this.id = id;
        }

        public int ID
        {
            get { return this.id; }
        }
    }
}
