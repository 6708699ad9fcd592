/*
 * Builds the single appender that loggers write to from the Appenders list. Appenders are added
 * first and Initialize is called next; only after that does GetLogger return a Logger instead of
 * null.
 */
using Caching;

namespace AldaTec.Diagnostics
{
	public class LogConfiguration : ILogConfiguration
	{
		// Methods
		public LogConfiguration()
		{
		}

		public void Initialize()
		{
			// One appender or many get a LogAppenderWrapper, while with none a NullLogAppender is
			// used unwrapped.
			if ( this.m_appenders.Count == 1 )
			{
				this.m_appender = new LogAppenderWrapper( this.m_appenders[ 0 ] );
			}
			else if ( this.m_appenders.Count > 1 )
			{
				this.m_appender = new LogAppenderWrapper( new CompositeLogAppender( this.m_appenders ) );
			}
			else
			{
				this.m_appender = new NullLogAppender();
			}
		}

		public ILog GetLogger( string name )
		{
			if ( this.m_appender == null )
			{
				return null;
			}
			return new Logger( name, this.m_appender );
		}

		public void SetLogLevel( string appenderName, LogLevel min, LogLevel max )
		{
			// Only the first appender with a matching name is changed, because of the break.
			foreach ( ILogAppender appender in this.m_appenders )
			{
				if ( appender.Name == appenderName )
				{
					appender.MinLevel = min;
					appender.MaxLevel = max;
					// Several appenders are combined in one composite (behind its wrapper), whose
					// cached range must be worked out again.
					if ( this.m_appender != null && this.m_appenders.Count > 1 )
					{
						this.m_appender.MinLevel = min;
						this.m_appender.MaxLevel = max;
					}
					break;
				}
			}
		}

		// Properties
		public LogAppenderList Appenders
		{
			get
			{
				return this.m_appenders;
			}
		}

		// Fields
		private ILogAppender m_appender;
		private readonly LogAppenderList m_appenders = new LogAppenderList();
	}
}
