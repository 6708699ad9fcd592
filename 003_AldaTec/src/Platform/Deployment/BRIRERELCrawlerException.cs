using System;

namespace AldaTec.Platform.Deployment {
	/// <summary>
	/// Represents errors that occur during data crawling.
	/// </summary>
	public class BRIRERELCrawlerException : BRIRERELDeploymentException {
		/// <summary>
		/// Initializes a new instance of the <see cref="T:BRIRERELCrawlerException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">A message that describes the error.</param>
		public BRIRERELCrawlerException(string message)
			: base(message) { }
		/// <summary>
		/// Initializes a new instance of the <see cref="T:BRIRERELCrawlerException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">A message that describes the error.</param>
		/// <param name="inner">The exception that is the cause of the current exception.</param>
		public BRIRERELCrawlerException(string message, Exception inner)
			: base(message, inner) { }
	}
}
