namespace AldaTec.Common.Data
{
	/// <summary>
	/// Base class for database connection strings.
	/// </summary>
	public abstract class ConnectionString
	{
		/// <summary>
		/// Splitting on both characters makes key and value tokens alternate in derived parsers.
		/// </summary>
		protected static readonly char[] TokenSeparators = new char[] {';', '='};
	
		protected ConnectionString()
		{
		}
	
		public abstract DatabaseType DatabaseType
		{
			get;
		}
	}
}
