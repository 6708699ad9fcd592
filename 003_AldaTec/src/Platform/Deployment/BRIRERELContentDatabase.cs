/*
 * Writes creation and modification times and author and editor user IDs straight into the
 * AllUserData table for one list item, without going through the SharePoint object model. Each
 * instance holds one SqlConnection, which is opened on first use. Each UpdateListItem overload
 * builds a parameterized UPDATE on that connection, fills in the list ID and item ID, and reports
 * whether exactly one row changed. GetConnection discards both cached commands on every call, so
 * each update rebuilds and re-prepares its command. Dispose releases both commands and then the
 * connection.
 */
using System;
using System.Data.SqlClient;
using Microsoft.SharePoint;

namespace AldaTec.Platform.Deployment
{
	// Customcode: This is a helper class to quickly update dates and users in AllUserData directly without using the API:

	internal class BRIRERELContentDatabase : IDisposable
	{
		// Constructors:

		internal BRIRERELContentDatabase(string dbConnectionString)
		{
			// Only null is rejected here; an empty or malformed string is not checked at this
			// point.
			if (dbConnectionString == null)
				throw new ArgumentNullException("dbConnectionString");

			this.dbConnectionString = dbConnectionString;
		}

		// Properties:

		internal string DatabaseConnectionString
		{
			get
			{
				return this.dbConnectionString;
			}
		}

		// Methods:

		internal bool UpdateListItem(
			Guid queryListId,
			int queryItemId,
			DateTime newCreatedTime,
			DateTime newModifiedTime,
			SPUser newCreatedBy,
			SPUser newModifiedBy
			)
		{
			// Sets all four columns. A time at or below DateTime.MinValue keeps the DateTime.Now
			// placeholder taken when the command was built. A null user writes 1073741823 instead
			// of a user ID.
			SqlConnection connection
				= this.GetConnection();


			// GetConnection has just set this field to null, so this block runs on every call.
			if (this.updateCreatedModifiedCommand == null)
			{
				this.updateCreatedModifiedCommand = (SqlCommand) connection.CreateCommand();

				// Only rows of the given list and item ID with tp_RowOrdinal 0 and tp_IsCurrent 1
				// are changed.
				this.updateCreatedModifiedCommand.CommandText = "UPDATE dbo.AllUserData "
					+ "SET tp_Created=@created,tp_Modified=@modified,tp_Author=@author,tp_Editor=@editor "
					+ "WHERE tp_ListId=@listid "
					+ "AND tp_ID=@itemid "
					+ "AND tp_RowOrdinal=0 "
					+ "AND tp_IsCurrent=1";

				// Parameters are read back by index below, so this order (created, modified,
				// author, editor, listid, itemid) must match indexes 0 to 5.
				this.updateCreatedModifiedCommand.Parameters.Add(
					new SqlParameter("@created", System.Data.SqlDbType.DateTime)
					);

				this.updateCreatedModifiedCommand.Parameters.Add(
					new SqlParameter("@modified", System.Data.SqlDbType.DateTime)
					);

				this.updateCreatedModifiedCommand.Parameters.Add(
					new SqlParameter("@author", System.Data.SqlDbType.Int)
					);

				this.updateCreatedModifiedCommand.Parameters.Add(
					new SqlParameter("@editor", System.Data.SqlDbType.Int)
					);

				this.updateCreatedModifiedCommand.Parameters.Add(
                    new SqlParameter("@listid", System.Data.SqlDbType.UniqueIdentifier)
					);

				this.updateCreatedModifiedCommand.Parameters.Add(
					new SqlParameter("@itemid", System.Data.SqlDbType.Int)
					);

				// Placeholder values give every parameter a value before Prepare; the steps below
				// overwrite them or leave them as defaults.
				this.updateCreatedModifiedCommand
					.Parameters[0]
					.Value = DateTime.Now;

				this.updateCreatedModifiedCommand
					.Parameters[1]
					.Value = DateTime.Now;

				this.updateCreatedModifiedCommand
					.Parameters[2]
					.Value = 0;

				this.updateCreatedModifiedCommand
					.Parameters[3]
					.Value = 0;

				this.updateCreatedModifiedCommand
					.Parameters[4]
					.Value = Guid.NewGuid();

				this.updateCreatedModifiedCommand
					.Parameters[5]
					.Value = 0;

				// Prepare runs on the connection that GetConnection has already opened.
				this.updateCreatedModifiedCommand
					.Prepare();
			}

			// Example: passing DateTime.MinValue for newCreatedTime writes the build-time
			// DateTime.Now into tp_Created, not the item's stored value.
			if (newCreatedTime > DateTime.MinValue)
				this.updateCreatedModifiedCommand
					.Parameters[0]
					.Value = newCreatedTime;

			if (newModifiedTime > DateTime.MinValue)
				this.updateCreatedModifiedCommand
					.Parameters[1]
					.Value = newModifiedTime;

			if (newCreatedBy != null)
				this.updateCreatedModifiedCommand
					.Parameters[2]
					.Value = newCreatedBy.ID;

			else
				this.updateCreatedModifiedCommand
					.Parameters[2]
					.Value = 1073741823;

			if (newModifiedBy != null)
				this.updateCreatedModifiedCommand
					.Parameters[3]
					.Value = newModifiedBy.ID;

			else
				this.updateCreatedModifiedCommand
					.Parameters[3]
					.Value = 1073741823;

			this.updateCreatedModifiedCommand
				.Parameters[4]
				.Value = queryListId;

			this.updateCreatedModifiedCommand
				.Parameters[5]
				.Value = queryItemId;

			// ExecuteNonQuery gives the affected row count. If no current row matches the list and
			// item, the count is 0 and the result is false.
			return this.updateCreatedModifiedCommand.ExecuteNonQuery() == 1;
		}

		internal bool UpdateListItem(
			Guid queryListId,
			int queryItemId,
			DateTime newModifiedTime,
			SPUser newModifiedBy
			)
		{
			// Changes only tp_Modified and tp_Editor; tp_Created and tp_Author keep their stored
			// values.
			SqlConnection connection
				= this.GetConnection();

			if (this.updateModifiedCommand == null)
			{
				this.updateModifiedCommand = connection.CreateCommand();
				this.updateModifiedCommand.CommandText = "UPDATE dbo.AllUserData "
					+ "SET tp_Modified=@modified,tp_Editor=@editor "
					+ "WHERE tp_ListId=@listid "
					+ "AND tp_ID=@itemid "
					+ "AND tp_RowOrdinal=0 "
					+ "AND tp_IsCurrent=1";

				this.updateModifiedCommand.Parameters.Add(
					new SqlParameter("@modified", System.Data.SqlDbType.DateTime)
					);

				this.updateModifiedCommand.Parameters.Add(
					new SqlParameter("@editor", System.Data.SqlDbType.Int)
					);

				this.updateModifiedCommand.Parameters.Add(
                    new SqlParameter("@listid", System.Data.SqlDbType.UniqueIdentifier)
					);

				this.updateModifiedCommand.Parameters.Add(
					new SqlParameter("@itemid", System.Data.SqlDbType.Int)
					);

				// Same placeholder step as the other overload; the indexes follow the add order
				// modified, editor, listid, itemid.
				this.updateModifiedCommand.Parameters[0]
					.Value = DateTime.Now;

				this.updateModifiedCommand.Parameters[1]
					.Value = 0;

				this.updateModifiedCommand.Parameters[2]
					.Value = Guid.NewGuid();

				this.updateModifiedCommand.Parameters[3]
					.Value = 0;

				this.updateModifiedCommand.Prepare();
			}

			// Unlike the other overload, the modified time is assigned without a DateTime.MinValue
			// check.
			this.updateModifiedCommand.Parameters[0]
				.Value = newModifiedTime;

			if (newModifiedBy != null)
			{
				this.updateModifiedCommand
					.Parameters[1]
					.Value = newModifiedBy.ID;
			}
			else
			{
				// Same fallback ID as the other overload when no editor is given.
				this.updateModifiedCommand.Parameters[1].Value
						= 1073741823;
			}

			this.updateModifiedCommand.Parameters[2]
				.Value = queryListId;

			this.updateModifiedCommand.Parameters[3]
				.Value = queryItemId;

			return this.updateModifiedCommand.ExecuteNonQuery() == 1;
		}

		public void Dispose()
		{
			// Commands are disposed before the connection they were created on. The fields are
			// nulled, so a second Dispose does nothing.
			if (this.updateCreatedModifiedCommand != null)
			{
				this.updateCreatedModifiedCommand.Dispose();
				this.updateCreatedModifiedCommand = null;
			}

			if (this.updateModifiedCommand != null)
			{
				this.updateModifiedCommand.Dispose();
				this.updateModifiedCommand = null;
			}

			if (this.sqlConnection != null)
			{
				this.sqlConnection.Dispose();
				this.sqlConnection = null;
			}
		}

		private SqlConnection GetConnection()
		{
			// Both cached commands are cleared on every call, including the one not about to be
			// used, so no command is kept from one update to the next.
			if (this.updateCreatedModifiedCommand != null)
			{
				this.updateCreatedModifiedCommand.Dispose();
				this.updateCreatedModifiedCommand = null;
			}

			if (this.updateModifiedCommand != null)
			{
				this.updateModifiedCommand.Dispose();
				this.updateModifiedCommand = null;
			}

			// The connection is opened once and then returned as is on later calls.
			if (this.sqlConnection == null)
			{
				this.sqlConnection =
					new SqlConnection(this.dbConnectionString);

				this.sqlConnection.Open();
			}

			return this.sqlConnection;
		}

		// Fields:

		private readonly string dbConnectionString;
		/// <summary>
		/// Null until the first update opens it, and null again after Dispose.
		/// </summary>
		private SqlConnection sqlConnection;
		private SqlCommand updateCreatedModifiedCommand;
		private SqlCommand updateModifiedCommand;
	}
}
