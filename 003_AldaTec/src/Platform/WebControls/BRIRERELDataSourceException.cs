/*
 * Sealed exception for data source failures, passing the message and an optional inner exception
 * to BRIRERELPlatformException.
 */
using System;

namespace AldaTec.Platform.WebControls
{
	public sealed class BRIRERELDataSourceException : BRIRERELPlatformException
	{
		public BRIRERELDataSourceException(string message) : base(message)
		{
		}

		public BRIRERELDataSourceException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
