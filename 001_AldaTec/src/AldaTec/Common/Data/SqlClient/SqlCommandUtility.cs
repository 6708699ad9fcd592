using System.Data.SqlClient;

namespace AldaTec.Common.Data.SqlClient
{
	/// <summary>
	/// Runs SQL text as commands on a connection, or on the connection of a transaction within
	/// that transaction.
	/// </summary>
	public class SqlCommandUtility
	{
		private readonly SqlConnection connection;

		private readonly SqlTransaction transaction;

		public SqlCommandUtility(SqlConnection connection)
		{
			this.connection = connection;
		}

		public SqlCommandUtility(SqlTransaction transaction)
		{
			this.connection = transaction.Connection;
			this.transaction = transaction;
		}

		/// <summary>
		/// Runs the text as one command and returns the number of rows it affected.
		/// </summary>
		public int ExecuteNonQuery(string commandText)
		{
			using (SqlCommand command = new SqlCommand(commandText, this.connection, this.transaction))
			{
				return command.ExecuteNonQuery();
			}
		}
	}
}
