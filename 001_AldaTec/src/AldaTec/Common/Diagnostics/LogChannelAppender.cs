using System;
using AldaTec.Common.Messaging;

namespace AldaTec.Diagnostics
{
	/// <summary>
	/// A log appender that writes logs to a message channel. This can be used to create remoting logging.
	/// </summary>
	public class LogChannelAppender : LogAppenderBase
	{
		private readonly IMessageChannel channel;
		private TimeSpan timeout;
		/// <summary>Initializes an instance of this class.</summary>
		public LogChannelAppender(string name, IMessageChannel channel) : base(name)
		{
			// The default send timeout is two seconds.
			this.timeout = TimeSpan.FromSeconds(2);
			this.channel = channel;
		}

		/// <summary>The timeout of sending messages in the message channel.</summary>
		public TimeSpan Timeout
		{
			get
			{
				return this.timeout;
			}
			set
			{
				this.timeout = value;
			}
		}

		/// <summary>The underlying message channel.</summary>
		public IMessageChannel Channel
		{
			get
			{
				return this.channel;
			}
		}
		/// <summary>Appends a log record to this appender.</summary>
		public override void Append(LogEntry entry)
		{
			// Entries below MinLevel are dropped here, before anything reaches the channel.
			if (entry.Level < this.MinLevel)
			{
				return;
			}

			// An oversize entry is still sent, with its message replaced. This also changes the
			// caller's entry object.
			if (entry.SerializedSize > this.channel.MaxMessageSize)
			{
				entry.Message = "Message too long!!";
				this.channel.Send(entry, this.timeout);
				return;
			}

			this.channel.Send(entry, this.timeout);
		}
		/// <summary>Lists of entries are not appended by this appender.</summary>
		public override void Append(LogEntryList entries) { }

	}
}
