// Stand-in for SharePoint Server 2013: whether a search query suggests spellings.
namespace Microsoft.Office.Server.Search.Query
{
    public enum SpellcheckMode
    {
        Suggest = 0,
        On = 1,
        Off = 2
    }
}
