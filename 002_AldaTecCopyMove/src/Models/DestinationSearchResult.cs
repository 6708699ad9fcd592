/*
 * Search output holding an error text, a row total with an exactness flag, and rows.
 */
using System.Collections.Generic;

namespace AldaTec.CopyMove.Models
{
	public class DestinationSearchResult
	{
		public string error;
		public int totalRows;
		public bool isTotalRowsExact;
		public List<DestinationSearchResultRow> rows = new List<DestinationSearchResultRow>();
	}
}
