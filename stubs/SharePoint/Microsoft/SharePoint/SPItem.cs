// Stand-in for SharePoint Server 2013: the base of list items.
namespace Microsoft.SharePoint
{
    public abstract class SPItem : SPSecurableObject
    {
        public abstract int ID { get; }

        public abstract object this[string fieldName] { get; set; }

        public abstract SPFieldCollection Fields { get; }

        public abstract void Update();

        public abstract void Delete();
    }
}
