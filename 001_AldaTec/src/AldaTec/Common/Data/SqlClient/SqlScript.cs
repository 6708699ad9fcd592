/*
 * Holds script text, substitutes added parameters into it, splits the result into batches at GO
 * lines and runs each batch through SqlCommandUtility, on a given connection, a given transaction
 * or a connection it opens itself. Parsing happens on every Execute, so changes made to Text or
 * parameters beforehand take effect.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using AldaTec.Collections;

namespace AldaTec.Common.Data.SqlClient
{
	/// <summary>
	/// A SQL script that is split into batches on GO lines and executed batch by batch.
	/// </summary>
	public class SqlScript
	{
		private string text;
		
		private NameValueCollection parameters;
		
		public SqlScript()
		{
		}

		public SqlScript(string text)
		{
			this.text = text;
		}
		
		public void AddParameter(string name, string value)
		{
			if ( parameters == null )
			{
				parameters = new NameValueCollection();
			}
			
			// Adding a name twice makes NameValueCollection return both values joined by a comma,
			// so 'a' then 'b' substitutes 'a,b'.
			parameters.Add(name, value);
		}

		public void Load(string filename)
		{
			using (StreamReader r = new StreamReader(filename))
			{
				text = r.ReadToEnd();
			}						
		}
		
		public int Execute(SqlConnection connection)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}
			
			SqlCommandUtility utility = new SqlCommandUtility( connection );
			string[] batches = ParseBatches();
			
			// Batches run in order; if ExecuteNonQuery throws, the remaining batches are not run.
			foreach (string b in batches)
			{
				utility.ExecuteNonQuery( b );
			}
			
			return 0;
		}	
		
		public int Execute(SqlTransaction transaction)
		{
			if (transaction == null)
			{
				throw new ArgumentNullException("transaction");
			}
			
			SqlCommandUtility utility = new SqlCommandUtility( transaction );
			string[] batches = ParseBatches();
			
			foreach (string b in batches)
			{
				utility.ExecuteNonQuery( b );
			}
			
			return 0;
		}
		
		
		public int Execute(SqlConnectionString constr)
		{
			using (SqlConnection connection = new SqlConnection( constr.ToString() ))
			{
				connection.Open();
				return Execute( connection );
			}
		}
		
		public string Text
		{
			get
			{
				return text;
			}
			
			set
			{
				text = value;
			}
		}
		
		private string[] ParseBatches()
		{
			StringList batches = new StringList();
			
			// Apply parameter replacement
			string scriptText = text;
			
			if (parameters != null)
			{
				for (int i = 0; i < parameters.Count; ++i)
				{
					string key = parameters.GetKey( i );
					string val = parameters[i];
					// Plain, case-sensitive replacement throughout the text, comments and string
					// literals included, in the order names were added; a later name can match
					// text an earlier value inserted.
					scriptText = scriptText.Replace( key, val );
				}
			}
			
			
			// Break the script into batches
			bool isBlockComment = false;			
			StringBuilder batch = new StringBuilder();
			StringReader r = new StringReader( scriptText );
			while ( true )
			{
				string line = r.ReadLine();
				
				if (line == null)
				{
					if (batch.Length > 0)
					{
						batches.Add( batch.ToString() );
					}	
					
					break;	
				}
				
				line = line.Trim();
				
				if (line == string.Empty)
				{
					continue;
				}
				
				if (isBlockComment)
				{
					if (line.EndsWith( "*/" ))
					{
						isBlockComment = false;
					}
					
					continue;
				}
				else if (line.StartsWith( "/*" ))
				{
					isBlockComment = !line.EndsWith( "*/" );
					continue;
				}
				else if (line.StartsWith( "//" ))
				{
					continue;
				}
				else if (line.Equals( "GO", StringComparison.OrdinalIgnoreCase ))
				{
					// Start a new batch
					if (batch.Length > 0)
					{
                        batches.Add( batch.ToString() );
						batch.Length = 0;
					}

					continue;			
				}

				// Everything else goes into the batch
				batch.Append( line ).Append( Environment.NewLine );
			}
			
			// Empty when the script has no content, so Execute then runs nothing.
			return batches.ToArray();
		}
	}
}
