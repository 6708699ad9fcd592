using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowServices;

namespace AldaTec.Platform.Workflow
{
	/// <summary>
	/// Holds one lazily opened connection and two lazily prepared commands that are reused across
	/// calls, so an instance is not meant for concurrent use; Dispose releases all three.
	/// </summary>
	internal class ContentDatabaseHelper : IDisposable
	{
		#region -- Private fields --

		private readonly string _dbConnectionString;
		private SqlConnection _connection;
		private SqlCommand _sUpdateAllUserData;
		private SqlCommand _sUpdateAllUserDataLower;

		#endregion

		#region -- Initialisation --

		/// <summary>
		/// Constructs a client for the specified database connection string.
		/// </summary>
		/// <param name="dbConnectionString">The connection string of the content database.</param>
		/// <exception cref="System.ArgumentNullException">If dbConnectionString is null.</exception>
		internal ContentDatabaseHelper(string dbConnectionString)
		{
			if (dbConnectionString == null)
			{
				throw new ArgumentNullException("dbConnectionString");
			}

			_dbConnectionString = dbConnectionString;
		}

		/// <summary>
		/// Constructs a client (scoped to a content database).
		/// </summary>
		/// <param name="contentDb">The content database to connect to.</param>
		/// <exception cref="ArgumentNullException">If contentDb is null.</exception>
		internal ContentDatabaseHelper(SPContentDatabase contentDb)
		{
			if (contentDb == null)
				throw new ArgumentNullException("contentDb");
			// Reads the connection string by reflection on the property name, so this throws if
			// the content database type exposes no such property.
			_dbConnectionString = (string)contentDb.GetType().GetProperty("DatabaseConnectionString").GetValue(contentDb, null);
		}

		#endregion

		#region -- Public methods --

		internal string DbConnectionString { get { return _dbConnectionString; } }

		/// <summary>
		/// Updates the created and modified dates and the author and editor of a list item.
		/// </summary>
		/// <remarks>
		/// This is achieved by updating the SharePoint database directly.
		/// </remarks>
		/// <param name="listId">The list id of the item to update.</param>
		/// <param name="itemId">The item id of the item to update.</param>
		/// <param name="created">The date created of the item.</param>
		/// <param name="modified">The date modified of the item.</param>
		/// <param name="author">The author of the item.</param>
		/// <param name="editor">The editor of the item.</param>
		/// <returns>True if the item is updated; False otherwise (zero rows is found).</returns>
		internal bool UpdateItem(Guid listId, int itemId, DateTime created, DateTime modified, SPUser author, SPUser editor)
		{
			var retVal = false;
			SqlConnection conn = null;
			SqlTransaction transaction = null;

			try
			{
				conn = PrepareConnection();
				// The command is built and prepared once on the shared connection; the placeholder
				// values only give Prepare typed inputs and are overwritten before every
				// execution.
				if (_sUpdateAllUserData == null)
				{
					_sUpdateAllUserData = conn.CreateCommand();
					_sUpdateAllUserData.CommandText = "UPDATE dbo.AllUserData SET tp_Created=@created,tp_Modified=@modified,tp_Author=@author,tp_Editor=@editor WHERE tp_ListId=@listid AND tp_ID=@itemid AND tp_RowOrdinal=0 AND tp_IsCurrent=1";
					_sUpdateAllUserData.Parameters.Add(new SqlParameter("@created", SqlDbType.DateTime));
					_sUpdateAllUserData.Parameters.Add(new SqlParameter("@modified", SqlDbType.DateTime));
					_sUpdateAllUserData.Parameters.Add(new SqlParameter("@author", SqlDbType.Int));
					_sUpdateAllUserData.Parameters.Add(new SqlParameter("@editor", SqlDbType.Int));
					_sUpdateAllUserData.Parameters.Add(new SqlParameter("@listid", SqlDbType.UniqueIdentifier));
					_sUpdateAllUserData.Parameters.Add(new SqlParameter("@itemid", SqlDbType.Int));
					_sUpdateAllUserData.Parameters[0].Value = DateTime.UtcNow;
					_sUpdateAllUserData.Parameters[1].Value = DateTime.UtcNow;
					_sUpdateAllUserData.Parameters[2].Value = 0;
					_sUpdateAllUserData.Parameters[3].Value = 0;
					_sUpdateAllUserData.Parameters[4].Value = Guid.NewGuid();
					_sUpdateAllUserData.Parameters[5].Value = 0;
					_sUpdateAllUserData.Prepare();
				}

				// DateTime.MinValue (the default value) means "not supplied" and is replaced by
				// the current UTC time, so a caller cannot leave the stored date unchanged.
				if (created > DateTime.MinValue)
				{
					_sUpdateAllUserData.Parameters[0].Value = created;
				}
				else
				{
					_sUpdateAllUserData.Parameters[0].Value = DateTime.UtcNow;
				}

				if (modified > DateTime.MinValue)
				{
					_sUpdateAllUserData.Parameters[1].Value = modified;
				}
				else
				{
					_sUpdateAllUserData.Parameters[1].Value = DateTime.UtcNow;
				}

				// A null author or editor is written as the fixed ID 0x3fffffff (1073741823)
				// rather than left unchanged.
				if (author != null)
				{
					_sUpdateAllUserData.Parameters[2].Value = author.ID;
				}
				else
				{
					_sUpdateAllUserData.Parameters[2].Value = 0x3fffffff;
				}

				if (editor != null)
				{
					_sUpdateAllUserData.Parameters[3].Value = editor.ID;
				}
				else
				{
					_sUpdateAllUserData.Parameters[3].Value = 0x3fffffff;
				}

				_sUpdateAllUserData.Parameters[4].Value = listId;
				_sUpdateAllUserData.Parameters[5].Value = itemId;
				// Each update runs in its own read-committed transaction, which the shared command
				// must be enlisted in before it executes.
				transaction = conn.BeginTransaction(IsolationLevel.ReadCommitted);
				_sUpdateAllUserData.Transaction = transaction;
				// Only exactly one affected row counts as success; zero rows, or more than one,
				// returns false.
				retVal = _sUpdateAllUserData.ExecuteNonQuery() == 1;
				transaction.Commit();

			}
			catch (SqlException)
			{
				// On a SQL error the transaction is rolled back, then after a 100 ms pause the
				// update is retried once on a fresh connection; the shared connection and command
				// stay as they are.
				if (transaction != null)
				{
					transaction.Rollback();
				}
				Thread.Sleep(100);
				// In this retry every exception is swallowed and reported as false.
				retVal = UpdateItemLower(listId, itemId, created, modified, author, editor);
			}
			catch (Exception)
			{
				if (transaction != null)
				{
					transaction.Rollback();
				}
				throw;
			}
			finally
			{
				// Detaches the finished transaction so the next call can enlist the reused command
				// in a new one.
				if (_sUpdateAllUserData != null) _sUpdateAllUserData.Transaction = null;
				if (transaction != null) transaction.Dispose();
			}
			return retVal;
		}

		/// <summary>
		/// Updates the modified date and the editor of a list item.
		/// </summary>
		/// <remarks>
		/// This is achieved by updating the SharePoint database directly.
		/// </remarks>
		/// <param name="listId">The list id of the item to update.</param>
		/// <param name="itemId">The item id of the item to update.</param>
		/// <param name="modified">The date modified of the item.</param>
		/// <param name="editor">The editor of the item.</param>
		/// <returns>True if the item is updated; False otherwise (zero rows is found).</returns>
		internal bool UpdateItem(Guid listId, int itemId, DateTime modified, SPUser editor)
		{
			var retVal = false;
			SqlConnection conn = null;
			SqlTransaction transaction = null;

			try
			{
				conn = PrepareConnection();
				// Same pattern as the full update, but touches only the modified date and the
				// editor.
				if (_sUpdateAllUserDataLower == null)
				{
					_sUpdateAllUserDataLower = conn.CreateCommand();
					_sUpdateAllUserDataLower.CommandText = "UPDATE dbo.AllUserData SET tp_Modified=@modified,tp_Editor=@editor WHERE tp_ListId=@listid AND tp_ID=@itemid AND tp_RowOrdinal=0 AND tp_IsCurrent=1";
					_sUpdateAllUserDataLower.Parameters.Add(new SqlParameter("@modified", SqlDbType.DateTime));
					_sUpdateAllUserDataLower.Parameters.Add(new SqlParameter("@editor", SqlDbType.Int));
					_sUpdateAllUserDataLower.Parameters.Add(new SqlParameter("@listid", SqlDbType.UniqueIdentifier));
					_sUpdateAllUserDataLower.Parameters.Add(new SqlParameter("@itemid", SqlDbType.Int));
					_sUpdateAllUserDataLower.Parameters[0].Value = DateTime.UtcNow;
					_sUpdateAllUserDataLower.Parameters[1].Value = 0;
					_sUpdateAllUserDataLower.Parameters[2].Value = Guid.NewGuid();
					_sUpdateAllUserDataLower.Parameters[3].Value = 0;
					_sUpdateAllUserDataLower.Prepare();
				}

				if (modified > DateTime.MinValue)
				{
					_sUpdateAllUserDataLower.Parameters[0].Value = modified;
				}
				else
				{
					_sUpdateAllUserDataLower.Parameters[0].Value = DateTime.UtcNow;
				}

				if (editor != null)
				{
					_sUpdateAllUserDataLower.Parameters[1].Value = editor.ID;
				}
				else
				{
					_sUpdateAllUserDataLower.Parameters[1].Value = 0x3fffffff;
				}

				_sUpdateAllUserDataLower.Parameters[2].Value = listId;
				_sUpdateAllUserDataLower.Parameters[3].Value = itemId;
				transaction = conn.BeginTransaction(IsolationLevel.ReadCommitted);
				_sUpdateAllUserDataLower.Transaction = transaction;
				retVal = _sUpdateAllUserDataLower.ExecuteNonQuery() == 1;
				transaction.Commit();

			}
			catch (SqlException)
			{
				if (transaction != null)
				{
					transaction.Rollback();
				}
				Thread.Sleep(100);
				// As in the full update, every exception of this retry is swallowed and reported as
				// false.
				retVal = UpdateItemLower(listId, itemId, modified, editor);
			}
			catch (Exception)
			{
				if (transaction != null)
				{
					transaction.Rollback();
				}
				throw;
			}
			finally
			{
				if (_sUpdateAllUserDataLower != null) _sUpdateAllUserDataLower.Transaction = null;
				if (transaction != null) transaction.Dispose();
			}
			return retVal;
		}

		/// <summary>
		/// Closes the connection.
		/// </summary>
		public void Dispose()
		{
			// Commands are disposed before the connection they were created on.
			if (_sUpdateAllUserData != null)
			{
				_sUpdateAllUserData.Dispose();
				_sUpdateAllUserData = null;
			}
			if (_sUpdateAllUserDataLower != null)
			{
				_sUpdateAllUserDataLower.Dispose();
				_sUpdateAllUserDataLower = null;
			}
			if (_connection != null)
			{
				_connection.Dispose();
				_connection = null;
			}
		}
		#endregion

		#region -- Private methods --

		/// <summary>
		/// Updates the created and modified dates and the author and editor of a list item
		/// using a new connection.
		/// </summary>
		/// <remarks>
		/// This is achieved by updating the SharePoint database directly. Errors are swallowed.
		/// </remarks>
		/// <param name="listId">The list id of the item to update.</param>
		/// <param name="itemId">The item id of the item to update.</param>
		/// <param name="created">The date created of the item.</param>
		/// <param name="modified">The date modified of the item.</param>
		/// <param name="author">The author of the item.</param>
		/// <param name="editor">The editor of the item.</param>
		/// <returns>True if the item is updated; False otherwise (zero rows is found or an error occurred).</returns>
		private bool UpdateItemLower(Guid listId, int itemId, DateTime created, DateTime modified, SPUser author, SPUser editor)
		{
			var retVal = false;
			SqlConnection conn = null;
			SqlCommand cmd = null;
			SqlTransaction transaction = null;

			try
			{
				conn = new SqlConnection(_dbConnectionString);
				conn.Open();
				cmd = conn.CreateCommand();
				cmd.CommandText = "UPDATE dbo.AllUserData SET tp_Created=@created,tp_Modified=@modified,tp_Author=@author,tp_Editor=@editor WHERE tp_ListId=@listid AND tp_ID=@itemid AND tp_RowOrdinal=0 AND tp_IsCurrent=1";
				cmd.Parameters.Add(new SqlParameter("@created", SqlDbType.DateTime));
				cmd.Parameters.Add(new SqlParameter("@modified", SqlDbType.DateTime));
				cmd.Parameters.Add(new SqlParameter("@author", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@editor", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@listid", SqlDbType.UniqueIdentifier));
				cmd.Parameters.Add(new SqlParameter("@itemid", SqlDbType.Int));
				// Applies the same defaults as the prepared path: MinValue becomes the current UTC
				// time and a null user becomes 0x3fffffff.
				cmd.Parameters[0].Value = created > DateTime.MinValue ? created : DateTime.UtcNow;
				cmd.Parameters[1].Value = modified > DateTime.MinValue ? modified : DateTime.UtcNow;
				cmd.Parameters[2].Value = author != null ? author.ID : 0x3fffffff;
				cmd.Parameters[3].Value = editor != null ? editor.ID : 0x3fffffff;
				cmd.Parameters[4].Value = listId;
				cmd.Parameters[5].Value = itemId;
				cmd.Prepare();
				transaction = conn.BeginTransaction(IsolationLevel.ReadCommitted);
				cmd.Transaction = transaction;
				retVal = cmd.ExecuteNonQuery() == 1;
				transaction.Commit();
			}
			catch (Exception)
			{
				if (transaction != null)
				{
					transaction.Rollback();
				}
			}
			finally
			{
				if (transaction != null) transaction.Dispose();
				if (cmd != null) cmd.Dispose();
				if (conn != null) conn.Dispose();
			}

			return retVal;
		}

		/// <summary>
		/// Updates the modified date and the editor of a list item using a new connection.
		/// </summary>
		/// <remarks>
		/// This is achieved by updating the SharePoint database directly.
		/// </remarks>
		/// <param name="listId">The list id of the item to update.</param>
		/// <param name="itemId">The item id of the item to update.</param>
		/// <param name="modified">The date modified of the item.</param>
		/// <param name="editor">The editor of the item.</param>
		/// <returns>True if the item is updated; False otherwise (zero rows is found).</returns>
		private bool UpdateItemLower(Guid listId, int itemId, DateTime modified, SPUser editor)
		{
			var retVal = false;
			SqlConnection conn = null;
			SqlCommand cmd = null;
			SqlTransaction transaction = null;

			try
			{
				conn = new SqlConnection(_dbConnectionString);
				conn.Open();
				cmd = conn.CreateCommand();
				cmd.CommandText = "UPDATE dbo.AllUserData SET tp_Modified=@modified,tp_Editor=@editor WHERE tp_ListId=@listid AND tp_ID=@itemid AND tp_RowOrdinal=0 AND tp_IsCurrent=1";
				cmd.Parameters.Add(new SqlParameter("@modified", SqlDbType.DateTime));
				cmd.Parameters.Add(new SqlParameter("@editor", SqlDbType.Int));
				cmd.Parameters.Add(new SqlParameter("@listid", SqlDbType.UniqueIdentifier));
				cmd.Parameters.Add(new SqlParameter("@itemid", SqlDbType.Int));
				cmd.Parameters[0].Value = modified > DateTime.MinValue ? modified : DateTime.UtcNow;
				cmd.Parameters[1].Value = editor != null ? editor.ID : 0x3fffffff;
				cmd.Parameters[2].Value = listId;
				cmd.Parameters[3].Value = itemId;
				cmd.Prepare();
				transaction = conn.BeginTransaction(IsolationLevel.ReadCommitted);
				cmd.Transaction = transaction;
				retVal = cmd.ExecuteNonQuery() == 1;
				transaction.Commit();
			}
			catch (Exception)
			{
				if (transaction != null)
				{
					transaction.Rollback();
				}
			}
			finally
			{
				if (transaction != null) transaction.Dispose();
				if (cmd != null) cmd.Dispose();
				if (conn != null) conn.Dispose();
			}

			return retVal;
		}

		/// <summary>
		/// Prepares the database connection.
		/// </summary>
		private SqlConnection PrepareConnection()
		{
			// Opened on first use and kept open until Dispose; a connection that failed to open is
			// not kept, so the next call tries again.
			if (_connection == null)
			{
				var connection = new SqlConnection(_dbConnectionString);
				connection.Open();
				_connection = connection;
			}

			return _connection;
		}
		#endregion
	}
}
