/*
 * Passes every log entry to each appender in a shared list, and reports the lowest MinLevel and
 * highest MaxLevel among them. Both levels are computed on first read and cached until their
 * setter clears the cache.
 */
using System;

namespace Caching
{
	internal sealed class CompositeLogAppender: AldaTec.Diagnostics.ILogAppender
	{
		/// <summary>
		/// Held by reference, so appenders added later still receive entries, but cached levels
		/// stay stale until a setter resets them.
		/// </summary>
		private AldaTec.Diagnostics.LogAppenderList appenders;

		private System.Nullable<AldaTec.Diagnostics.LogLevel> minLevel;

		private System.Nullable<AldaTec.Diagnostics.LogLevel> maxLevel;

		internal CompositeLogAppender(AldaTec.Diagnostics.LogAppenderList appenders)
		{
			this.appenders = appenders;
		}

		public string Name
		{
			get
			{
				return "CompositeLogAppender";
			}
		}

		public AldaTec.Diagnostics.LogLevel MinLevel
		{
			get
			{
				// The first appender seeds the cache, and later ones replace it only when lower;
				// levels 3, 1, 2 give 3, then 1, with 2 skipped, so the result is 1.
				if (!this.minLevel.HasValue)
				{
					foreach (AldaTec.Diagnostics.ILogAppender x in this.appenders)
					{
						if (this.minLevel.HasValue)
						{
							AldaTec.Diagnostics.LogLevel level = x.MinLevel;
							System.Nullable<AldaTec.Diagnostics.LogLevel> current = this.minLevel;
							if (!(level < current.GetValueOrDefault() && current.HasValue))
							{
								continue;
							}
						}
						this.minLevel = new System.Nullable<AldaTec.Diagnostics.LogLevel>(x.MinLevel);
					}
				}

				// With no appenders the cache stays empty and Value throws
				// InvalidOperationException.
				return this.minLevel.Value;
			}

			set
			{
				// The assigned value is ignored; the setter only clears the cache so that the next
				// get recomputes from the appenders.
				this.minLevel = null;
			}
		}

		public AldaTec.Diagnostics.LogLevel MaxLevel
		{
			get
			{
				// Mirrors MinLevel but keeps the highest level; 3, 1, 2 give 3.
				if (!this.maxLevel.HasValue)
				{
					foreach (AldaTec.Diagnostics.ILogAppender x in this.appenders)
					{
						if (this.maxLevel.HasValue)
						{
							AldaTec.Diagnostics.LogLevel level = x.MaxLevel;
							System.Nullable<AldaTec.Diagnostics.LogLevel> current = this.maxLevel;
							if (!(level > current.GetValueOrDefault() && current.HasValue))
							{
								continue;
							}
						}
						this.maxLevel = new System.Nullable<AldaTec.Diagnostics.LogLevel>(x.MaxLevel);
					}
				}

				return this.maxLevel.Value;
			}

			set
			{
				this.maxLevel = null;
			}
		}

		public void Append(AldaTec.Diagnostics.LogEntry entry)
		{
			// The count is read once, before the loop starts.
			for (int x = this.appenders.Count, y = 0; (y < x); y++)
			{
				this.appenders[y].Append(entry);
			}
		}

		public void Append(AldaTec.Diagnostics.LogEntryList entries)
		{
			for (int x = this.appenders.Count, y = 0; (y < x); y++)
			{
				this.appenders[y].Append(entries);
			}
		}
	}
}
