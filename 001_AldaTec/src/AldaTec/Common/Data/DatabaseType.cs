namespace AldaTec.Common.Data
{
	/// <summary>
	/// Describes the available database types.
	/// </summary>
	public enum DatabaseType {
		/// <summary>
		/// MS SQL Server database.
		/// </summary>
		SqlServer,
		/// <summary>
		/// OleDB data access provider.
		/// </summary>
		OleDB,
		/// <summary>
		/// ODBC data access provider.
		/// </summary>
		ODBC,
		/// <summary>
		/// Oracle database.
		/// </summary>
		Oracle
	}
}
