// Stand-in for SharePoint Server 2013: one property of a feature.
namespace Microsoft.SharePoint
{
    public sealed class SPFeatureProperty
    {
        public SPFeatureProperty(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
