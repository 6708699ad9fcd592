// Stand-in for SharePoint Server 2013: the direction of a search sort.
namespace Microsoft.Office.Server.Search.Query
{
    public enum SortDirection
    {
        Ascending = 0,
        Descending = 1,
        FQLFormula = 2
    }
}
