using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using MySql.Data.MySqlClient;
using WELROBEXLogging;

namespace welrobex.Common.Data
{
    /// <summary>
    /// Manages access to a MySQL database
    /// </summary>
    public class MySQLProvider : BaseDataProvider
    {
        /// <summary>
        /// Converts a given parameter into a MySqlParameter whilst setting the correct type to it.
        /// </summary>
        /// <param name="param">DB parameter to convert</param>
        /// <returns>MySqlParameter passed as an IDataParameter</returns>
        protected override IDataParameter ConvertParam(DataParameter param)
        {
            // The value is typed before the direction is set, so null values become DBNull.
            MySqlParameter sParam = new MySqlParameter(param.Name, param.Value);
            SetDBType(sParam);
            switch (param.Direction)
            {
                case DataParameter.ParamDirection.Input:
                    sParam.Direction = ParameterDirection.Input;
                    break;
                case DataParameter.ParamDirection.InputOutput:
                    sParam.Direction = ParameterDirection.InputOutput;
                    break;
                case DataParameter.ParamDirection.Output:
                    sParam.Direction = ParameterDirection.Output;
                    break;
                case DataParameter.ParamDirection.Return:
                    sParam.Direction = ParameterDirection.ReturnValue;
                    break;
                default:
                    sParam.Direction = ParameterDirection.Input;
                    break;
            }
            return sParam;
        }

        /// <summary>
        /// Quick convertion of params in case there is no SQLParamter object
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        protected override IDataParameter ConvertParam(string Name, Object Value)
        {
            return ConvertParam(new DataParameter(Name, Value, DataParameter.ParamDirection.Input));
        }

        /// <summary>
        /// Gets a connection to the SQL server.
        /// </summary>
        /// <param name="connectionDetails">Identifier of the connection setting (key into the application configuration file)</param>
        /// <returns></returns>
        public override IDbConnection GetConnection(string connectionString)
        {
            MySqlConnection MyConnection = new MySqlConnection();
            // A null or empty argument falls back to the databaseConnection entry in
            // configuration.
            if (string.IsNullOrEmpty(connectionString))
            {
                //Get the connection string from the config file
                connectionString = getConnectionStringFromKey("databaseConnection");
            }
            // The fallback returns an empty string, not null, for a missing entry, so an empty
            // string counts as missing.
            if (!string.IsNullOrEmpty(connectionString))
            {
                try
                {
                    // The connection is only configured here; it is returned unopened.
                    MyConnection.ConnectionString = connectionString;
                    DbConnectionStringBuilder logDetails = new DbConnectionStringBuilder();
                    logDetails.ConnectionString = MyConnection.ConnectionString;
                    // MySQL accepts both Password and Pwd as keys, so both are removed before
                    // logging.
                    logDetails.Remove("Password");
                    logDetails.Remove("Pwd");
                    WELROBEXLog.DataDebug(string.Format("Connecting to SQL Server using connection string: {0}", logDetails.ConnectionString), "Provider GetConnection");
                }
                catch (MySqlException mex)
                {
                    WELROBEXLog.Exception("Failed to connect to database server.", "Provider GetConnection", mex);
                    throw new AuthorisationFailureException();
                }
            }
            else
            {
                WELROBEXLog.Debug("No connection string was either provided or found in the configuration.", "Cannot connect to a database server");
                throw new ConfigurationException("The application is not configured correctly.  Please check logs for more details.");
            }
            return MyConnection;
        }

        /// <summary>
        /// Creates a command to execute 
        /// </summary>
        /// <param name="statement"></param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        protected override IDbCommand GetCommand(string statement, ConnectionShuttle connection, IDbTransaction transaction)
        {
            // A connection or transaction of another provider's type becomes null through the as
            // cast.
            return new MySqlCommand(statement, connection.Connection as MySqlConnection, transaction as MySqlTransaction);
        }

        /// <summary>
        /// Generic command to handle stored procedures
        /// </summary>
        /// <param name="name"></param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        protected override IDbCommand GetStoredProcedureCommand(string name, ConnectionShuttle connection, IDbTransaction transaction)
        {
            // The command text is used as the procedure name.
            MySqlCommand SqlComm = new MySqlCommand(name, connection.Connection as MySqlConnection, transaction as MySqlTransaction);
            SqlComm.CommandType = CommandType.StoredProcedure;
            return SqlComm;
        }
    }
}
