using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Configuration;
using WELROBEXLogging;

namespace welrobex.Common.Data
{
    /// <summary>
    /// The base class for all of the data providers we have available
    /// </summary>
    abstract public class BaseDataProvider
    {
        // Abstract functions that must be implemented in order for us to have access to the database
        abstract public IDbConnection GetConnection(string connectionString);

        /// <summary>
        /// A function to help us get the proper command, independent of the manager that is being used.
        /// </summary>
        /// <param name="statement"></param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        abstract protected IDbCommand GetCommand(string statement, ConnectionShuttle connection, IDbTransaction transaction);

        /// <summary>
        /// A function to help us get the stored proceedure command, independent of the manager that is being used.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        abstract protected IDbCommand GetStoredProcedureCommand(string name, ConnectionShuttle connection, IDbTransaction transaction);

        /// <summary>
        /// Converts one of our SQLParameters into the correct paramter, independent of the manager
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        abstract protected IDataParameter ConvertParam(DataParameter param);

        /// <summary>
        /// Quick convertion of params in case there is no SQLParamter object
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        abstract protected IDataParameter ConvertParam(string Name, object Value);

        /// <summary>
        /// Get the connection string for the current database connection setting
        /// </summary>
        /// <param name="configKey"></param>
        /// <returns></returns>
        protected string getConnectionStringFromKey(string configKey)
        {
            // A missing key yields an empty string rather than null.
            ConnectionStringSettings connectionDetails = ConfigurationManager.ConnectionStrings[configKey];
            return connectionDetails != null ? connectionDetails.ConnectionString : "";
        }

        /// <summary>
        /// Upper bound on tries, counting the first, for the retry loops below; a value of 1 means
        /// no retry.
        /// </summary>
        public int connectionAttempts { get; set; }

        /// <summary>
        /// Initialise the provider
        /// </summary>
        public BaseDataProvider()
        {
            //Set the global connection attempt limit if the config has it
            int connectionLimit = 3;
            // A value in configuration that is not an integer makes int.Parse throw, so the
            // provider cannot be constructed.
            string limit = ConfigurationManager.AppSettings["ConnectionAttempts"];
            connectionLimit = !string.IsNullOrEmpty(limit) ? int.Parse(limit) : connectionLimit;
            this.connectionAttempts = connectionLimit;
        }

        /// <summary>
        /// Add the paramters to the command object
        /// </summary>
        /// <param name="parameters"></param>
        /// <param name="sqlCmd"></param>
        protected void AddParams(DataParameter[] parameters, IDbCommand sqlCmd)
        {
            // A null array adds nothing, which the no-parameter overloads depend on when they pass
            // null.
            if (parameters != null)
            {
                foreach (DataParameter param in parameters)
                {
                    sqlCmd.Parameters.Add(ConvertParam(param));
                }
            }
        }

        /// <summary>
        /// Set the database type of the given paramter
        /// </summary>
        /// <param name="param"></param>
        protected void SetDBType(IDataParameter param)
        {
            if (param.Value != null)
            {
                // The switch uses the runtime type name, so types with the same short name in
                // other namespaces match too.
                switch (param.Value.GetType().Name.ToUpper())
                {
                    case "STRING":
                        param.DbType = DbType.String;
                        break;

                    case "INT32":
                        param.DbType = DbType.Int32;
                        break;

                    case "INT64":
                    // LONG never matches a runtime type name because long is reported as Int64;
                    // INT64 covers it.
                    case "LONG":
                        param.DbType = DbType.Int64;
                        break;

                    case "DATETIME":
                        param.DbType = DbType.DateTime;
                        break;

                    case "BOOLEAN":
                        param.DbType = DbType.Boolean;
                        break;

                    case "DECIMAL":
                        param.DbType = DbType.Decimal;
                        break;

                    case "SINGLE":
                        param.DbType = DbType.Single;
                        break;

                    case "DOUBLE":
                        param.DbType = DbType.Double;
                        break;

                    case "CHAR":
                        param.DbType = DbType.String;
                        break;

                    case "BYTE[]":
                        param.DbType = DbType.Binary;
                        break;

                    default:
                        try
                        {
                            // Enums are sent as Int32; an enum with a wider underlying type is
                            // still labelled Int32.
                            if (Enum.IsDefined(param.Value.GetType(), param.Value) || param.Value.GetType().IsEnum)
                            {
                                param.DbType = DbType.Int32;
                                break;
                            }
                        }
                        catch { }
                        // Any other type, such as Guid or Int16, is rejected here rather than
                        // passed through.
                        throw new Exception("Unknown Parameter Value passed " + param.Value.GetType().Name.ToUpper());
                }
                param.Value = param.Value;
            }
            else
            {
                // Null becomes DBNull because ADO.NET treats a null Value as no value supplied.
                param.Value = DBNull.Value;
            }
        }

        /// <summary>
        /// Execute a select query to return a DB reader (not automatically closed)
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="SQLQuery"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public IDataReader GetReader(ConnectionShuttle connection, string SQLQuery, params DataParameter[] parameters)
        {
            WELROBEXLog.DataDebug("SQL: " + DateTime.Now.ToShortTimeString() + ": " + SQLQuery, "GetReader");
            // Runs with no transaction, and the caller must close the reader and connection.
            IDbCommand cmd = GetCommand(SQLQuery, connection, null);
            AddParams(parameters, cmd);
            // Ten minute timeout, because reads here can be long running.
            cmd.CommandTimeout = 600;
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Execute a query for one value (first row first column)
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="SQLStatement"></param>
        /// <returns></returns>
        public object getValue(ConnectionShuttle connection, IDbTransaction transaction, string SQLStatement)
        {
            // Passing null for the params array makes AddParams add no parameters.
            return getValue(connection, transaction, SQLStatement, null);
        }

        /// <summary>
        /// Execute a query for one value (first row first column)
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="SQLStatement"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public object getValue(ConnectionShuttle connection, IDbTransaction transaction, string SQLStatement, params DataParameter[] parameters)
        {
            WELROBEXLog.DataDebug("SQL: " + DateTime.Now.ToShortTimeString() + ": " + SQLStatement, "GetValue");
            int retryCount = 1;
            object retVal = null;
            bool ownTransaction = false;
            // If either the connection or transaction is missing, a new pair is opened and the
            // passed connection is ignored.
            if(connection == null || transaction == null)
            {
                //Need to get a connection and transaction
                connection = DataLayer.GetDataLayer.GetConnection("BDP:GetValue");
                transaction = connection.Connection.BeginTransaction();
                ownTransaction = true;
            }
            try
            {
                while (true)
                {
                    try
                    {
                        IDbCommand cmd = GetCommand(SQLStatement, connection, transaction);
                        AddParams(parameters, cmd);
                        retVal = cmd.ExecuteScalar();
                        // Commit only when this method opened the transaction; a caller's
                        // transaction is left for the caller to commit.
                        if(ownTransaction)
                            transaction.Commit();
                        return retVal;
                    }
                    catch (Exception ex)
                    {
                        WELROBEXLog.Exception("Execution failed in attempt:" + retryCount.ToString(), MethodInfo.GetCurrentMethod().Name,ex);
                        // A caller's transaction cannot be rolled back and retried here without
                        // undoing the caller's other work.
                        if (!ownTransaction) //we cannot retry if we're using a connection and transaction passed to us otherwise we'll corrupt the transaction 
                            throw;
                        else if (retryCount >= this.connectionAttempts)
                        {
                            // After connectionAttempts tries the work is rolled back and the last
                            // error rethrown; with the default of 3 that is three runs.
                            transaction.Rollback();
                            throw;
                        }
                        else
                        {
                            retryCount++;
                            transaction.Rollback();
                            // Each retry runs on a fresh connection and transaction, because the
                            // failed connection may be unusable.
                            connection.Dispose();
                            connection = DataLayer.GetDataLayer.GetConnection("BDP:GetValue" + retryCount.ToString());
                            transaction = connection.Connection.BeginTransaction();
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Only a connection this method opened is disposed; a caller's connection stays
                // open.
                if(ownTransaction)
                {
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Execute a query that should return no results (if it does it's not an issue)
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="SQLStatement"></param>
        /// <returns></returns>
        public int ExecuteNonQuery(ConnectionShuttle connection, IDbTransaction transaction, string SQLStatement)
        {
            return ExecuteNonQuery(connection, transaction, SQLStatement, null);
        }

        /// <summary>
        /// Execute a query that should return no results (if it does it's not an issue)
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="SQLStatement"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public int ExecuteNonQuery(ConnectionShuttle connection, IDbTransaction transaction, string SQLStatement, params DataParameter[] parameters)
        {
            WELROBEXLog.DataDebug("SQL: " + DateTime.Now.ToShortTimeString() + ": " + SQLStatement, MethodInfo.GetCurrentMethod().Name);
            int rowsAffected = -1;
            int retryCount = 1;
            bool ownTransaction = false;
            if (connection == null || transaction == null)
            {
                //Need to get a connection and transaction
                connection = DataLayer.GetDataLayer.GetConnection("BDP:ExecuteNonQuery");
                transaction = connection.Connection.BeginTransaction();
                ownTransaction = true;
            }
            try
            {
                while (true)
                {
                    try
                    {
                        IDbCommand cmd = GetCommand(SQLStatement, connection, transaction);
                        AddParams(parameters, cmd);
                        rowsAffected = cmd.ExecuteNonQuery();
                        if (ownTransaction)
                            transaction.Commit();
                        return rowsAffected;
                    }
                    catch (Exception ex)
                    {
                        WELROBEXLog.Exception("Execution failed in attempt:" + retryCount.ToString(), MethodInfo.GetCurrentMethod().Name, ex);
                        if (!ownTransaction) //we cannot retry if we're using a connection and transaction passed to us otherwise we'll corrupt the transaction 
                            throw;
                        else if (retryCount >= this.connectionAttempts)
                        {
                            transaction.Rollback();
                            throw;
                        }
                        else
                        {
                            retryCount++;
                            transaction.Rollback();
                            connection.Dispose();
                            connection = DataLayer.GetDataLayer.GetConnection("BDP:GetReader" + retryCount.ToString());
                            transaction = connection.Connection.BeginTransaction();
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (ownTransaction)
                {
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Execute a stored procedure that should return no results (if it does it's not an issue)
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="procedureName"></param>
        /// <param name="parameters"></param>
        public List<DataParameter> ExecuteStoredProcedure(ConnectionShuttle connection, IDbTransaction transaction, string procedureName, params DataParameter[] parameters)
        {
            WELROBEXLog.DataDebug("SQL Stored Procedure: " + DateTime.Now.ToShortTimeString() + ": " + procedureName, MethodInfo.GetCurrentMethod().Name);
            int retryCount = 1;
            bool ownTransaction = false;
            if (connection == null || transaction == null)
            {
                //Need to get a connection and transaction
                connection = DataLayer.GetDataLayer.GetConnection("BDP:ExecuteNonQuery");
                transaction = connection.Connection.BeginTransaction();
                ownTransaction = true;
            }
            List<DataParameter> retVal = new List<DataParameter>();
            try
            {
                while (true)
                {
                    try
                    {
                        IDbCommand cmd = GetStoredProcedureCommand(procedureName, connection, transaction);
                        AddParams(parameters, cmd);
                        cmd.ExecuteNonQuery();
                        if (ownTransaction)
                            transaction.Commit();

                        // Output values are read only after execution, and the scan returns every
                        // non-input parameter including return values.
                        foreach (DbParameter param in cmd.Parameters)
                        {
                            if (param.Direction != ParameterDirection.Input)
                            {
                                DataParameter.ParamDirection direction;
                                switch (param.Direction)
                                {
                                    case ParameterDirection.Input:
                                        direction = DataParameter.ParamDirection.Input;
                                        break;
                                    case ParameterDirection.InputOutput:
                                        direction = DataParameter.ParamDirection.InputOutput;
                                        break;
                                    case ParameterDirection.Output:
                                        direction = DataParameter.ParamDirection.Output;
                                        break;
                                    case ParameterDirection.ReturnValue:
                                        direction = DataParameter.ParamDirection.Return;
                                        break;
                                    default:
                                        direction = DataParameter.ParamDirection.Output;
                                        break;
                                }
                                retVal.Add(new DataParameter(param.ParameterName, param.Value, direction));
                            }
                        }
                        // Leaves the retry loop so the collected outputs are returned after the
                        // finally has disposed any owned connection.
                        break;
                    }
                    catch (Exception ex)
                    {
                        WELROBEXLog.Exception("Execution failed in attempt:" + retryCount.ToString(), MethodInfo.GetCurrentMethod().Name, ex);
                        if (!ownTransaction) //we cannot retry if we're using a connection and transaction passed to us otherwise we'll corrupt the transaction 
                            throw;
                        else if (retryCount >= this.connectionAttempts)
                        {
                            transaction.Rollback();
                            throw;
                        }
                        else
                        {
                            retryCount++;
                            transaction.Rollback();
                            connection.Dispose();
                            connection = DataLayer.GetDataLayer.GetConnection("BDP:GetReader" + retryCount.ToString());
                            transaction = connection.Connection.BeginTransaction();
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (ownTransaction)
                {
                    connection.Dispose();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Execute a stored procedure and get a DataReader for the result
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="procedureName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public IDataReader GetStoredProcedureReader<T>(ConnectionShuttle connection, IDbTransaction transaction, string procedureName, params DataParameter[] parameters)
        {
            WELROBEXLog.DataDebug("SQL Stored Procedure: " + DateTime.Now.ToShortTimeString() + ": " + procedureName, MethodInfo.GetCurrentMethod().Name);
            // No retry and no owned transaction; the caller supplies the connection and disposes
            // the reader.
            IDbCommand cmd = GetStoredProcedureCommand(procedureName, connection, transaction);
            AddParams(parameters, cmd);
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Execute a query which returns a number of rows
        /// </summary>
        /// <param name="SQLQuery"></param>
        /// <returns></returns>
        public int? ExecuteScalar(ConnectionShuttle connection = null, IDbTransaction transaction = null, string SQLStatement = null, params DataParameter[] parameters)
        {
            WELROBEXLog.DataDebug("SQL: " + DateTime.Now.ToShortTimeString() + ": " + SQLStatement, MethodInfo.GetCurrentMethod().Name);
            int? rowsAffected = null;
            int retryCount = 1;
            bool ownTransaction = false;
            if (connection == null || transaction == null)
            {
                //Need to get a connection and transaction
                connection = DataLayer.GetDataLayer.GetConnection("BDP:ExecuteScalar");
                transaction = connection.Connection.BeginTransaction();
                ownTransaction = true;
            }
            try
            {
                while (true)
                {
                    try
                    {
                        IDbCommand cmd = GetCommand(SQLStatement, connection, transaction);
                        AddParams(parameters, cmd);
                        var result = cmd.ExecuteScalar();
                        // A DBNull result gives null, and Convert.ToInt32 throws for a value that
                        // is not numeric.
                        if (result is DBNull)
                        {
                            rowsAffected = null;
                        }
                        else
                        {
                            // A null result, when no row comes back, converts to 0 rather than
                            // null.
                            rowsAffected = Convert.ToInt32(result);
                        }
                        if (ownTransaction)
                            transaction.Commit();
                        return rowsAffected;
                    }
                    catch (Exception ex)
                    {
                        WELROBEXLog.Exception("Execution failed in attempt:" + retryCount.ToString(), MethodInfo.GetCurrentMethod().Name, ex);
                        if (!ownTransaction) //we cannot retry if we're using a connection and transaction passed to us otherwise we'll corrupt the transaction 
                            throw;
                        else if (retryCount >= this.connectionAttempts)
                        {
                            transaction.Rollback();
                            throw;
                        }
                        else
                        {
                            retryCount++;
                            transaction.Rollback();
                            connection.Dispose();
                            connection = DataLayer.GetDataLayer.GetConnection("BDP:ExecuteScalar" + retryCount.ToString());
                            transaction = connection.Connection.BeginTransaction();
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (ownTransaction)
                {
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Execute a query which returns a number of rows (function resets return value to -1 for each instance
        /// </summary>
        /// <param name="SQLQuery"></param>
        /// <returns></returns>
        [Obsolete()]
        public int ExecuteScalarOld(ConnectionShuttle connection = null, IDbTransaction transaction = null, string SQLStatement = null, params DataParameter[] parameters)
        {
            WELROBEXLog.DataDebug("SQL: " + DateTime.Now.ToShortTimeString() + ": " + SQLStatement, MethodInfo.GetCurrentMethod().Name);
            int rowsAffected = -1;
            bool usingDifferentConnection = false;
            // Only a missing connection triggers a new one; a null transaction is passed through
            // unchanged.
            if (connection == null)
            {
                //Open a new connection with a new identifier
                connection = DataLayer.GetDataLayer.GetConnection("BDP:ExecuteScalar");
                usingDifferentConnection = true;
            }
            IDbCommand cmd = GetCommand(SQLStatement, connection, transaction);
            AddParams(parameters, cmd);

            try
            {
                rowsAffected = Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (Exception ex)
            {
                WELROBEXLog.Exception("Execution failed", MethodInfo.GetCurrentMethod().Name, ex);
                throw;
            }
            finally
            {
                // An owned connection is disposed whether or not the command failed.
                if (usingDifferentConnection)
                {
                    connection.Dispose();
                }
            }
            return rowsAffected;
        }
    }
}
