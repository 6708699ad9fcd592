// Stand-in for SharePoint Server 2013: the error of a search query that cannot be run.
using System;

namespace Microsoft.Office.Server.Search.Query
{
    public class SearchQueryException : Exception
    {
        public SearchQueryException() { }
        public SearchQueryException(string message) : base(message) { }
        public SearchQueryException(string message, Exception innerException) : base(message, innerException) { }
    }
}
