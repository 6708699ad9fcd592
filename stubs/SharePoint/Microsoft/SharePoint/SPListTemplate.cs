// Stand-in for SharePoint Server 2013: a list template (its options for adding lists).
namespace Microsoft.SharePoint
{
    public sealed class SPListTemplate
    {
        public enum QuickLaunchOptions
        {
            Off = 0,
            On = 1,
            Default = 2
        }
    }
}
