/*
 * Wraps SqlClient access for an SQL calendar source, set up from an AggregationConfigSQL or
 * property by property. The three listing methods browse a server step by step: databases, then
 * the tables of DatabaseName, then the columns of DataTable. GetItems runs the SELECT that
 * AggregationSQL builds. Each call opens and disposes its own connection from
 * BuildConnectionString, so no connection is kept between calls. Failures go to a handler that
 * sets IsValid to false and fills ErrorMesssage, and the method returns what it had collected, or
 * null for GetItems.
 */
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using CysaRix.SharePoint.Common;

namespace CysaRix.WebParts
{
    internal class CalendarSourceSQLOpener : CalendarSourceOpenerBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarSourceSQLOpener"/> class.
        /// </summary>
        public CalendarSourceSQLOpener()
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalendarSourceSQLOpener"/> class.
        /// </summary>
        /// <param name="configSQL">The config SQL.</param>
        public CalendarSourceSQLOpener(AggregationConfigSQL configSQL)
        {
            ServerName = configSQL.ServerName;
            // UseTrustedConection selects Windows integrated security. Otherwise the stored user
            // name and password form an SQL Server login in BuildConnectionString.
            Authentication = configSQL.UseTrustedConection ? ESQLAuthentication.Windows : ESQLAuthentication.SQLServer;
            UserName = configSQL.UserName;
            UserPassword = configSQL.UserPassword;
            DatabaseName = configSQL.DatabaseName;
            DataTable = configSQL.DataTable;
        }

        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        /// <value>The name of the server.</value>
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets the name of the database.
        /// </summary>
        /// <value>The name of the database.</value>
        public string DatabaseName { get; set; }

        /// <summary>
        /// Gets or sets the data table.
        /// </summary>
        /// <value>The data table.</value>
        public string DataTable { get; set; }

        /// <summary>
        /// Gets or sets the authentication.
        /// </summary>
        /// <value>The authentication.</value>
        public ESQLAuthentication Authentication { get; set; }

        /// <summary>
        /// Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the user password.
        /// </summary>
        /// <value>The user password.</value>
        public string UserPassword { get; set; }

        /// <summary>
        /// Validates this instance.
        /// </summary>
        public override void Validate()
        {
            bool valid = false;

            // Only the server name is required; database, table and credentials are not checked
            // here.
            if (string.IsNullOrEmpty(ServerName))
            {
                ErrorMesssage = Resources.RunTime.CysaRix_ProfessionalCalendar.Error_SQLServerMustBeSpecified;
            }
            else
            {
                valid = true;
            }

            IsValid = valid;
        }

        /// <summary>
        /// Gets the server databases.
        /// </summary>
        /// <returns></returns>
        public List<string> GetServerDatabases()
        {
            
            List<string> databases = new List<string>();

            // Unlike the table and column listings, this one runs Validate first. An empty server
            // name therefore gives an empty list and the server-required message without any
            // connection attempt.
            Validate();

            if (IsValid)
            {
                // Connects to the master catalog, since no database may have been chosen yet.
                string connectionString = BuildConnectionString("master");

                TryCatch.Run(
                    delegate
                    {                        
                        using (SqlConnection sqlConn = new SqlConnection())
                        {
                            sqlConn.ConnectionString = connectionString;

                            using (SqlCommand sqlComm = new SqlCommand("SELECT name FROM master.dbo.sysdatabases ORDER BY name", sqlConn))
                            {
                                sqlConn.Open();

                                using (SqlDataReader sqlRead = sqlComm.ExecuteReader())
                                {
                                    // Names read before an error stay in the list, so after a
                                    // failure the result can be partial.
                                    while (sqlRead.Read())
                                    {
                                        databases.Add(sqlRead.GetString(0));
                                    }
                                }
                            }
                        }
                    },
                    e =>
                    {
                        // Errors are reported through IsValid and ErrorMesssage instead of being
                        // thrown to the caller; a SQL error by the server's own text (Mono's
                        // SqlException.Message repeats it on a new line, which breaks the page's
                        // validator script).
                        IsValid = false;
                        ErrorMesssage = e is SqlException ? ((SqlException)e).Errors[0].Message : e.Message;
                    });
            }
            return databases;
        }

        /// <summary>
        /// Gets the database tables.
        /// </summary>
        /// <returns></returns>
        public List<string> GetDatabaseTables()
        {
            List<string> tables = new List<string>();

            // An empty DatabaseName returns an empty list and leaves IsValid and ErrorMesssage
            // unchanged.
            if (!string.IsNullOrEmpty(DatabaseName))
            {
                TryCatch.RunCode runCode = () =>
                        {
                            string connectionString = BuildConnectionString(DatabaseName);

                            using (SqlConnection sqlConn = new SqlConnection(connectionString))
                            {
                                sqlConn.ConnectionString = connectionString;

                                // INFORMATION_SCHEMA.TABLES lists views as well as base tables,
                                // across every schema, and returns names without a schema prefix.
                                string command = "SELECT [TABLE_NAME] FROM [INFORMATION_SCHEMA].[TABLES] ORDER BY [TABLE_NAME]";
                                 
                                using (SqlCommand sqlComm = new SqlCommand(command, sqlConn))
                                {
                                    sqlConn.Open();

                                    using (SqlDataReader sqlRead = sqlComm.ExecuteReader())
                                    {
                                        while (sqlRead.Read())
                                        {

                                            tables.Add(sqlRead.GetString(0));
                                        }
                                    }
                                }
                            }
                        };

                TryCatch.Run(
                   runCode,
                   e =>
                   {
                       IsValid = false;
                       ErrorMesssage = e is SqlException ? ((SqlException)e).Errors[0].Message : e.Message;
                   });
            }
            return tables;
        }

        /// <summary>
        /// Gets the data columns.
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<string, string>> GetDataColumns()
        {
            List<KeyValuePair<string, string>> columns = new List<KeyValuePair<string, string>>();

            if (!string.IsNullOrEmpty(DataTable))
            {
                TryCatch.Run(
                   delegate()
                   {
                       string connectionString = BuildConnectionString(DatabaseName);

                       using (SqlConnection sqlConn = new SqlConnection(connectionString))
                       {
                           sqlConn.ConnectionString = connectionString;

                           // The table name is passed as a parameter, not placed in the command
                           // text. Each pair holds a column name and its SQL type name. Same-named
                           // tables in different schemas all contribute their columns.
                           string command = "SELECT [COLUMN_NAME], [DATA_TYPE] FROM [INFORMATION_SCHEMA].[COLUMNS] WHERE [TABLE_NAME] = @tableName ORDER BY [COLUMN_NAME]";

                           using (SqlCommand sqlComm = new SqlCommand(command, sqlConn))
                           {
                               sqlComm.Parameters.AddWithValue("@tableName", DataTable);

                               sqlConn.Open();

                               using (SqlDataReader sqlRead = sqlComm.ExecuteReader())
                               {
                                   while (sqlRead.Read())
                                   {
                                       string colName = sqlRead.GetString(0).ToString();
                                       string dataType = sqlRead.GetString(1).ToString();
                                       columns.Add(new KeyValuePair<string, string>(colName, dataType));
                                   }
                               }
                           }
                       }
                   },
                    e =>
                    {
                        IsValid = false;
                        ErrorMesssage = e is SqlException ? ((SqlException)e).Errors[0].Message : e.Message;
                   });
            }
            return columns;
        }

        /// <summary>
        /// Gets the items to be aggregated.
        /// </summary>
        /// <param name="selectCommand">The select command.</param>
        /// <returns></returns>
        public DataRowCollection GetItems(string selectCommand)
        {
            // Stays null if the query fails, so callers must check IsValid before reading the
            // rows.
            DataRowCollection rows = null;

            TryCatch.Run(
                delegate()
                    {                        
                        using (SqlConnection sqlConn = new SqlConnection(BuildConnectionString()))
                        {
                            using (SqlDataAdapter myCommand = new SqlDataAdapter(selectCommand, sqlConn))
                            {
                                DataSet ds = new DataSet();
                                // Fill opens and closes the connection itself. Only the first
                                // result set is used; a command that yields no table makes
                                // Tables[0] throw into the error handler.
                                myCommand.Fill(ds);
                                rows = ds.Tables[0].Rows;
                            }
                        }
                    },
                    e =>
                        {
                            IsValid = false;
                            // The full exception text is kept here, not only the first SQL error
                            // as in the listing methods.
                            ErrorMesssage = e.Message;
                        });
            return rows;
        }
        #region Private Members

        /// <summary>
        /// Builds the connection string.
        /// </summary>
        /// <returns></returns>
        internal string BuildConnectionString()
        {
            // Uses the configured DatabaseName. A null or empty name leaves Initial Catalog empty,
            // so the login's default database applies.
            return BuildConnectionString(this.DatabaseName);
        }

        /// <summary>
        /// Builds the connection string.
        /// </summary>
        private string BuildConnectionString(string dataBase)
        {
            // Values set through the builder are quoted when they contain separators, so a
            // password containing ';' stays one value. Null properties become empty strings.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();

            builder.DataSource = ServerName ?? string.Empty;
            builder.InitialCatalog = dataBase ?? string.Empty;

            if (Authentication == ESQLAuthentication.Windows)
            {
                // Integrated security connects as the Windows identity the code runs under; the
                // stored user name and password are not used.
                builder.IntegratedSecurity = true;
            }
            else
            {
                builder.UserID = UserName ?? string.Empty;
                builder.Password = UserPassword ?? string.Empty;
            }

            string cnnCmd = builder.ConnectionString;

            return cnnCmd;
        }

        #endregion
    }
}
