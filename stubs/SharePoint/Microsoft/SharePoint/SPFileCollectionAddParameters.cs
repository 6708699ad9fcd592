// Stand-in for SharePoint Server 2013: the options of SPFileCollection.Add.
namespace Microsoft.SharePoint
{
    public sealed class SPFileCollectionAddParameters
    {
        public bool Overwrite { get; set; }

        public bool CheckRequiredFields { get; set; }

        public bool AutoCheckoutOnInvalidData { get; set; }

        public string CheckInComment { get; set; }

        public bool ThrowOnVirusFound { get; set; }
    }
}
