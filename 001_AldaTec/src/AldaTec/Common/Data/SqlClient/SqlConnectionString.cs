/*
 * Holds the parts of a SQL Server connection string, either parsed from text or set one property
 * at a time, and rebuilds them into a fixed-order string that is cached in toString. Every setter
 * clears that cache, so ToString, Open, Equals and GetHashCode all work from the rebuilt text
 * rather than from the text first passed in. Two instances are equal when they rebuild to the same
 * string, whatever key order or key casing the source text used.
 */
using System;
using System.Data.SqlClient;
using System.Text;

namespace AldaTec.Common.Data.SqlClient
{
    public class SqlConnectionString : ConnectionString
    {
        private string dataSource;
        private string database;
        private string server;
        private string userId;

        private string password;
        private bool isTrusted;
        private string application;
        /// <summary>
        /// Cached result of ToString; null means it must be rebuilt on the next call.
        /// </summary>
        private string toString;
        /// <summary>
        /// Seconds; written to the string only when above zero, so the default of zero leaves
        /// Connect Timeout out.
        /// </summary>
        private int timeout;


        public SqlConnectionString()
        {
        }

        /// <summary>
        /// Splits on semicolons, then on the first equals sign of each token, so 'Password=a=b'
        /// stores the password a=b. Keys are lowercased but not trimmed, so ' Database=app' matches
        /// no case below; values keep their spaces and casing. Any key not listed below is skipped,
        /// and a key seen twice keeps its last value.
        /// </summary>
        public SqlConnectionString(string sqlConnectionString)
        {
            // "Server=db1;Database=app;" yields Server=db1, Database=app and a final empty
            // token. The check below drops that last token because it has no equals sign.
            string[] tokens = sqlConnectionString.Split(';');

            int i = 0;
            int tokenCount = tokens.Length;

            // An empty input gives one empty token, so nothing is set and isTrusted stays false.
            while (i < tokenCount)
            {
                string pair = tokens[i++];
                int separator = pair.IndexOf('=');

                // A token without an equals sign has no value and is ignored.
                if (separator < 0)
                {
                    continue;
                }

                string key = pair.Substring(0, separator).ToLower();
                string val = pair.Substring(separator + 1);

                switch (key)
                {
                    case "data source":
                    case "datasource":
                        dataSource = val;
                        break;

                    case "server":
                        server = val;
                        break;

                    case "initial catalog":
                    case "database":
                        database = val;
                        break;

                    case "userid":
                    case "user id":
                        userId = val;
                        break;

                    case "password":
                        password = val;
                        break;

                    case "application":
                    case "app":
                        application = val;
                        break;

                    case "integrated security":
                    case "trusted_connection":
                        // Only "yes", "true" and "sspi", in any case, count as trusted. Every other
                        // value sets the flag false.
                        isTrusted = (val.ToLower() == "yes" || val.ToLower() == "true" || val.ToLower() == "sspi");
                        break;
                }
            }
        }


        /// <summary>
        /// Builds a trusted connection, so ToString emits Trusted_Connection=yes and no user or
        /// password.
        /// </summary>
        public SqlConnectionString(string server, string database)
        {
            this.server = server;
            this.database = database;
            isTrusted = true;
        }


        public string DataSource
        {
            get
            {
                return dataSource;
            }

            set
            {
                dataSource = value;
                toString = null;
            }
        }


        /// <remarks>
        /// DataSource and Server should not both have values (DataSource will take
        /// precedence).
        /// </remarks>
        public string Server
        {
            get
            {
                return server;
            }

            set
            {
                server = value;
                toString = null;
            }
        }


        public string UserId
        {
            get
            {
                return userId;
            }

            set
            {
                userId = value;
                toString = null;
            }
        }


        public string Password
        {
            get
            {
                return password;
            }

            set
            {
                password = value;
                toString = null;
            }
        }


        public bool IsTrusted
        {
            get
            {
                return isTrusted;
            }

            set
            {
                isTrusted = value;
                toString = null;
            }
        }


        public string Application
        {
            get
            {
                return application;
            }

            set
            {
                application = value;
                toString = null;
            }
        }


        public string Database
        {
            get
            {
                return database;
            }

            set
            {
                database = value;
                toString = null;
            }
        }


        /// <summary>
        /// The timeout in seconds for creating a connection to the database.
        /// </summary>
        public int Timeout
        {
            get
            {
                return timeout;
            }

            set
            {
                timeout = value;
                toString = null;
            }
        }


        /// <summary>
        /// Opens a new connection on the rebuilt string; the caller owns the returned connection
        /// and must dispose it.
        /// </summary>
        public SqlConnection Open()
        {
            SqlConnection result = new SqlConnection(ToString());
            result.Open();
            return result;
        }


        /// <summary>
        /// Example: Server=db1, Database=app and trusted give
        /// 'Server=db1;Database=app;Trusted_Connection=yes;'. DataSource is written instead of
        /// Server when both are set, and neither is written when both are null.
        /// </summary>
        public override string ToString()
        {
            if (toString == null)
            {
                StringBuilder sb = new StringBuilder(50);

                if (dataSource != null)
                {
                    sb.Append("Data Source=").Append(dataSource).Append(";");
                }
                else if (server != null)
                {
                    sb.Append("Server=").Append(server).Append(";");
                }

                if (database != null)
                {
                    sb.Append("Database=").Append(database).Append(";");
                }

                if (application != null)
                {
                    sb.Append("App=").Append(application).Append(";");
                }

                if (isTrusted)
                {
                    sb.Append("Trusted_Connection=yes;");
                }
                else
                {
                    // When not trusted, User Id and Password are always written; a null value
                    // appends nothing, giving 'User Id=;'.
                    sb.Append("User Id=").Append(UserId).Append(";");
                    sb.Append("Password=").Append(Password).Append(";");
                }

                if (timeout > 0)
                {
                    sb.Append("Connect Timeout=").Append(timeout).Append(";");
                }

                toString = sb.ToString();
            }

            return toString;
        }


        /// <summary>
        /// Compares the rebuilt strings ordinally, so value casing matters but key order and key
        /// spelling in the source text do not; anything that is not a SqlConnectionString is
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            SqlConnectionString connection = obj as SqlConnectionString;
            return (connection != null) && ToString().Equals(connection.ToString());
        }


        /// <summary>
        /// Hashes the same rebuilt string that Equals compares, keeping the two consistent.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }


        public override DatabaseType DatabaseType
        {
            get
            {
                return Data.DatabaseType.SqlServer;
            }
        }
    }
}
