// Stand-in for SharePoint Server 2013: whether all keywords or any keyword must match.
namespace Microsoft.Office.Server.Search.Query
{
    public enum KeywordInclusion
    {
        AllKeywords = 0,
        AnyKeyword = 1
    }
}
