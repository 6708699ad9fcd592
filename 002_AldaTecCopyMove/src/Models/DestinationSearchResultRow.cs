/*
 * One destination search hit: kind, icon, title, URL and two date strings.
 */
namespace AldaTec.CopyMove.Models
{
	public class DestinationSearchResultRow
	{
		public string type;
		public string icon;
		public string title;
		public string url;
		public string displayDate;
		public string date;
	}
}
