/*
 * Supplies the SQL Server versions of the base provider's hooks: turning DataParameter values into
 * SqlParameter objects, opening a SqlConnection, and building plain or stored-procedure SqlCommand
 * objects bound to a ConnectionShuttle's connection and an optional transaction. GetConnection
 * returns the connection already opened.
 */
namespace welrobex.Common.Data
{
    using System;
    using System.Data;
    using WELROBEXLogging;

    public class TSQLProvider : BaseDataProvider
    {
        /// <summary>
        /// Maps each direction one to one onto ADO.NET's ParameterDirection, with Return becoming
        /// ReturnValue and any unlisted value falling back to Input.
        /// </summary>
        protected override IDataParameter ConvertParam(DataParameter param)
        {
            var newParam = new System.Data.SqlClient.SqlParameter(param.Name, param.Value);
            SetDBType(newParam);

            switch (param.Direction)
            {
                case DataParameter.ParamDirection.Input:
                    newParam.Direction = ParameterDirection.Input;
                    break;
                case DataParameter.ParamDirection.InputOutput:
                    newParam.Direction = ParameterDirection.InputOutput;
                    break;
                case DataParameter.ParamDirection.Output:
                    newParam.Direction = ParameterDirection.Output;
                    break;
                case DataParameter.ParamDirection.Return:
                    newParam.Direction = ParameterDirection.ReturnValue;
                    break;
                default:
                    newParam.Direction = ParameterDirection.Input;
                    break;
            }

            return newParam;
        }

        /// <summary>
        /// This name and value shortcut always creates an input parameter.
        /// </summary>
        protected override IDataParameter ConvertParam(string Name, object Value)
        {
            return ConvertParam(new DataParameter(Name, Value, DataParameter.ParamDirection.Input));
        }

        /// <summary>
        /// A null or empty argument falls back to the connection string stored under the config key
        /// databaseConnection; if that is also empty, a ConfigurationException is thrown before any
        /// attempt to connect.
        /// </summary>
        public override IDbConnection GetConnection(string connectionString)
        {
            var connection = new System.Data.SqlClient.SqlConnection();
            if (string.IsNullOrEmpty(connectionString))
            {
                connectionString = getConnectionStringFromKey("databaseConnection");
            }

            if (!string.IsNullOrEmpty(connectionString))
            {
                try
                {
                    connection.ConnectionString = connectionString;
                    // DataSource is read after ConnectionString is assigned, so the log shows the
                    // server named in that string.
                    WELROBEXLog.DataDebug(string.Format("Connecting to SQL Server using data source: {0}", connection.DataSource), "Provider GetConnection", VerbosityLevel.FullDebug, "DataLayer");
                    connection.Open();
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    // Any SqlException while opening, whether from bad credentials, an unreachable
                    // server or another cause, is logged and surfaced as
                    // AuthorisationFailureException, with the original exception kept only in the
                    // log.
                    WELROBEXLog.Exception("Failed to connect to database server.", "Provider GetConnection", ex, VerbosityLevel.Production, "DataLayer");
                    throw new AuthorisationFailureException();
                }
            }
            else // No connection string was found in the config, and none was provided.  Throw an exception.
            {
                WELROBEXLog.Debug("No connection string was either provided or found in the configuration.", "Cannot connect to a database server", VerbosityLevel.Production, "DataLayer");
                throw new ConfigurationException("The application is not configured correctly.  Please check logs for more details.");
            }

            return connection;
        }

        protected override IDbCommand GetCommand(string statement, ConnectionShuttle connection, IDbTransaction transaction)
        {
            if (transaction != null)
            {
                // The as casts yield null for connections or transactions of other providers
                // rather than throwing.
                return new System.Data.SqlClient.SqlCommand(statement, connection.Connection as System.Data.SqlClient.SqlConnection, transaction as System.Data.SqlClient.SqlTransaction);
            }
            return new System.Data.SqlClient.SqlCommand(statement, connection.Connection as System.Data.SqlClient.SqlConnection);
        }

        protected override IDbCommand GetStoredProcedureCommand(string name, ConnectionShuttle connection, IDbTransaction transaction)
        {
            // Unlike GetCommand, this passes the transaction in every case; when it is null the
            // command simply has no transaction.
            var sqlCmd = new System.Data.SqlClient.SqlCommand(name, connection.Connection as System.Data.SqlClient.SqlConnection, transaction as System.Data.SqlClient.SqlTransaction);
            sqlCmd.CommandType = CommandType.StoredProcedure;
            return sqlCmd;
        }
    }
}
