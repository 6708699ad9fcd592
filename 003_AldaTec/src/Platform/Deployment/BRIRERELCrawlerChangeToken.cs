using System;
using Microsoft.SharePoint.Administration;

namespace AldaTec.Platform.Deployment {
	/// <summary>
	/// Represents a SharePoint Products and Technologies object containing information about the last change detected by the crawler.
	/// </summary>
	public class BRIRERELCrawlerChangeToken {
		/// <summary>
		/// The token string is held exactly as given and returned unchanged by ToString, so a null
		/// or empty input passes through as is.
		/// </summary>
		private string _token;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:BRIRERELCrawlerChangeToken"/> class based on a string.
		/// </summary>
		/// <param name="token">The last crawled change token.</param>
		public BRIRERELCrawlerChangeToken(string token) {
			_token = token;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:BRIRERELCrawlerChangeToken"/> class based on a date/time.
		/// </summary>
		/// <param name="changeStartTime">The start time of the last crawl.</param>
		public BRIRERELCrawlerChangeToken(DateTime changeStartTime) {
			// Ticks count 100-nanosecond intervals from year one, so the prefix plus the tick
			// count gives a text form such as "CST:" followed by the digits of the tick value.
			_token = "CST:" + changeStartTime.Ticks.ToString();
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString() {
			return _token;
		}
	}
}
