// Stand-in for SharePoint Server 2013: the kinds of search result tables.
namespace Microsoft.Office.Server.Search.Query
{
    public static class KnownTableTypes
    {
        public const string RelevantResults = "RelevantResults";
    }
}
