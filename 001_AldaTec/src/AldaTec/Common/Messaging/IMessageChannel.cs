using System;

namespace AldaTec.Common.Messaging
{
	/// <summary>
	/// Encapsulates a communication channel, communication <see cref="object"/>s being exchanged over this channel
	/// transparently.
	/// </summary>
	public interface IMessageChannel
	{

		/// <summary>
		/// Sends a <see cref="object"/> to the remote party.
		/// </summary>
		/// <param name="message">The <see cref="object"/> to send.</param>
		/// <returns><c>true</c> if the <see cref="object"/> was sent, <c>false</c> if not.</returns>
		bool Send(object message);
		/// <summary>
		/// Sends a <see cref="object"/> to the remote party with a timeout.
		/// </summary>
		/// <param name="message">The <see cref="object"/> to send.</param>
		/// <param name="timeout">The send timeout.</param>
		/// <returns><c>true</c> if the <see cref="object"/> was sent, <c>false</c> if not (or timed out).</returns>
		bool Send(object message, TimeSpan timeout);
		/// <summary>
		/// Receives a <see cref="object"/> from the remote party an unspecified delay.
		/// </summary>
		/// <returns>The received <see cref="object"/> (or <c>null</c> if the channel was closed or encountered failure).</returns>
		object Receive();
		/// <summary>
		/// Receives a <see cref="object"/> from the remote party with a timeout.
		/// </summary>
		/// <param name="timeout">The receive timeout.</param>
		/// <returns>The received <see cref="object"/> (or <c>null</c> if the channel was closed or encountered failure).</returns>
		object Receive(TimeSpan timeout);
		/// <summary>
		/// Gets the maximum size of a message over this channel (in bytes).
		/// </summary>
		int MaxMessageSize {
			// Messages larger than this many bytes cannot be sent over the channel.
			get;
		}
	}
}
