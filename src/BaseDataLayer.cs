using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WELROBEXLogging;
using static welrobex.Common.Data.DataAttributes;
using System.Data.SQLite;
using System.Text;
using System.Reflection;
using System.Data.Common;

namespace welrobex.Common.Data
{
    /// <summary>
    /// Provides data access to the underlying database, using reflection to populate business objects to and from the database.
    /// </summary>
    [Obsolete()]
    public class BaseDataLayer
    {
        /// <summary>
        /// Base data layer constructor
        /// </summary>
        /// <param name="connectionDetails"><see cref="IConnectionDetails">IConnectionDetails</see></param>
        public BaseDataLayer(IConnectionDetails connectionDetails = null)
        {
            // A null details argument is handed to ConnectionPool unchanged.
            pool = new ConnectionPool(connectionDetails);
        }

        #region SQL
            /// <summary>
            /// Placeholders: {0} is the FROM text including joins, {1} the selected columns, {2}
            /// the where clause with its own leading space or nothing, and {3} the row limit.
            /// </summary>
            public string getSQL_standard
            {
                get { return "SELECT {1} FROM {0} {2}"; }
            }
            public string getSQL_top
            {
                get { return "SELECT {1} FROM {0} {2} LIMIT {3}"; }
            }
            public string getSQL_count
            {
                get { return "SELECT count({1}) FROM {0} {2}"; }
            }
            public string getSQL_distinct
            {
                get { return "SELECT DISTINCT {1} FROM {0} {2}"; }
            }
            public string getSQL_fieldName
            {
                // Field names are wrapped in backticks, the quoting MySQL and SQLite accept for
                // identifiers.
                get { return "`{0}`"; }
            }
            public string getSQL_variable
            {
                // Parameter markers use the @name form; DataParameter names are given without the
                // @.
                get { return "@{0}"; }
            }

            public string IfNull(string colunmName, string value)
            {
                // For example, IfNull("Age", "0") gives "ifnull(Age, 0)". Both arguments are
                // inserted as raw SQL text.
                return string.Format("ifnull({0}, {1})", colunmName, value);
            }

            public string ConCat(params string[] ConCatUs)
            {
                // A separator is added after every item but the last. For example,
                // ConCat("a", "' '", "b") gives "CONCAT(a, ' ', b)".
                return string.Format("CONCAT({0})", string.Join(", ", ConCatUs));
            }
        #endregion

        #region POOL
            /// <summary>
            /// Number of connections retained by the connection pool.
            /// </summary>
            public int PoolSize
            {
                get
                {
                    return pool.PoolSize;
                }
            }
            /// <summary>
            /// Number of connections of the pool currently in use.
            /// </summary>
            public int PoolUsingSize
            {
                get
                {
                    return pool.PoolUsingSize;
                }
            }
            /// <summary>
            /// Number of free connections in the pool.
            /// </summary>
            public int PoolFreeSize
            {
                get
                {
                    return pool.PoolFreeSize;
                }
            }

            /// <summary>
            /// Checks the health of the connection pool.
            /// </summary>
            /// <returns>Returns true if healthy, false otherwise.</returns>
            public bool PoolIsHealthy
            {
                // Healthy means every retained connection is counted as either free or in use. For
                // example, 10 retained with 3 used and 7 free is healthy.
                get { return pool.PoolSize == (pool.PoolFreeSize + pool.PoolUsingSize); }
            }

            /// <summary>
            /// Provides a readout of the connection pools status.
            /// </summary>
            public string PoolStatus
            {
                get
                {
                    if (!PoolIsHealthy)
                    {
                        // Counts are padded to three digits, e.g. "Retaining 010 Connections,
                        // Used:003, Free:007.". A count over 999 simply prints more digits.
                        return string.Format("Retaining {0} Connections, Used:{1}, Free:{2}. Issue!",
                            PoolSize.ToString("000"), PoolUsingSize.ToString("000"), PoolFreeSize.ToString("000"));
                    }
                    else
                        return string.Format("Retaining {0} Connections, Used:{1}, Free:{2}.",
                            PoolSize.ToString("000"), PoolUsingSize.ToString("000"), PoolFreeSize.ToString("000"));
                }
            }

            public string[] PoolReadOut
            {
                get
                {
                    return pool.ReadOut();
                }
            }

            /// <summary>
            /// Connection pool instance.
            /// </summary>
            ConnectionPool pool { get; set; }

            #region Connection helper methods
            /// <summary>
            /// 
            /// </summary>
            /// <param name="refrence"></param>
            /// <returns>ConnectionShuttle</returns>
            public ConnectionShuttle GetConection(string refrence)
            {

                try
                {
                    // The reference string is passed through to the pool with the request.
                    return pool.GetConnection(refrence);
                }
                catch (FreeConnectionPoolEmptyException e1)
                {
                    WELROBEXLog.Exception("Connection pool was full, conection request timed out.", "Get Conection", e1);
                    // Pool exhaustion is logged and reported as null instead of an exception, so
                    // callers must handle a null connection.
                    return null;
                }
            }

            #endregion
        #endregion

        #region BaseDataStatement methods

        /// <summary>
        /// Returns a list of objects of the given type from the supplied table name and criteria.  Optional tableName to provide custom table/view mapping.
        /// </summary>
        /// <param name="type">Coded class type of object to return.</param>
        /// <param name="tableName">(Optional)</param>
        /// <param name="joins">(Optional) List of <see cref="JoinParameters">JoinParameters</see>.</param>
        /// <param name="criteria">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>List of objects.</returns>
        public List<object> GetObjectListJoin(Type type, string tableName, List<JoinParameters> joins, string criteria, params DataParameter[] parameters)
        {
            if (string.IsNullOrEmpty(tableName))
                tableName = getTableName(type);

            // This non-generic path returns plain objects of the given type. An empty tableName is
            // replaced by the type's mapped table.
            return getObjects(type, null, buildJoin(tableName, joins), buildSelections(type, tableName), buildWhere(tableName, criteria, parameters), parameters);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="type"></param>
        /// <param name="connection"></param>
        /// <param name="tables"></param>
        /// <param name="selections"></param>
        /// <param name="where"></param>
        /// <param name="parameters"></param>
        /// <returns>List of objects.</returns>
        protected List<object> getObjects(Type type, ConnectionShuttle connection, string tables, string selections, string where, params DataParameter[] parameters)
        {
            return getObjectListFromSQL(type, connection, string.Format(getSQL_standard, tables, selections, where), parameters);
        }

        /// <summary>
        /// Returns a list of object of a specified type from given SQL query.
        /// </summary>
        /// <param name="type">The type of object to return.</param>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see></param>
        /// <param name="SQLQuery">SQL Query to execute.</param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<object> getObjectListFromSQL(Type type, ConnectionShuttle connection, string SQLQuery, params DataParameter[] parameters)
        {
            List<object> objects = new List<object>();
            int connectionAttemptsMade = 1;
            bool mustDisposeConnection = false;

            if (connection == null)
            {
                // GetConection returns null when the pool has no free connection, so the first
                // read fails and the retry below fetches a replacement.
                connection = GetConection("BDL:GetObjectListFromSQL");
                mustDisposeConnection = true;
            }

            try
            {
                // The loop leaves only through the break after a full read, or through a rethrow
                // once retries are spent or not allowed.
                while (true)
                {
                    try
                    {
                        using (IDataReader dataReaderToPopulateStatementFrom =
                                DataProvider.Get.GetReader(connection, SQLQuery, parameters))
                        {
                            while (dataReaderToPopulateStatementFrom.Read())
                            {
                                object business_object = populateObjectFromData(type, dataReaderToPopulateStatementFrom);

                                // A null result from populateObjectFromData is skipped, so the
                                // list can be shorter than the number of rows read.
                                if (business_object != null)
                                {
                                    objects.Add(business_object);
                                }
                            }
                            // Close is called before the using block disposes the reader. The
                            // reader is finished either way before the connection can be disposed
                            // in finally.
                            dataReaderToPopulateStatementFrom.Close();
                        }
                        break;
                    }
                    catch (Exception e1)
                    {
                        WELROBEXLog.Exception("Execution failed", MethodBase.GetCurrentMethod().Name, e1);

                        // A retry happens only when this method took the connection itself. A
                        // caller's connection is never swapped, so a failure on it is rethrown at
                        // once. The number of tries is capped by
                        // DataProvider.Get.connectionAttempts.
                        if (mustDisposeConnection && connectionAttemptsMade < DataProvider.Get.connectionAttempts)
                        {
                            connectionAttemptsMade++;
                            // Rows read before the failure are read again on the replacement.
                            objects.Clear();
                            // The failed connection is disposed before its replacement is fetched,
                            // so this method holds only one connection at a time.
                            connection?.Dispose();
                            // The replacement connection comes from DataLayer.GetDataLayer, not
                            // from this instance's pool. The finally block still disposes it,
                            // because mustDisposeConnection stays true.
                            connection = DataLayer.GetDataLayer.GetConnection("BDP:GetReader" + connectionAttemptsMade);
                        }
                        else
                            throw;
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Only a connection obtained inside this method is disposed here. A connection
                // passed in by the caller stays open for the caller to use and release.
                if (mustDisposeConnection)
                    connection?.Dispose();
            }
            return objects;
        }

        /// <summary>
        /// Deletes a object from a table based on the information provided in the parameters.
        /// </summary>
        /// <param name="type">Type of object to delete.</param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="tableName"></param>
        /// <param name="criteria"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public bool DeleteObject(Type type, ConnectionShuttle connection, IDbTransaction transaction, string tableName, string criteria, params DataParameter[] parameters)
        {
            if (string.IsNullOrEmpty(tableName))
                tableName = getTableName(type);

            string sqlToExecute = "Delete from " + tableName;
            sqlToExecute += buildWhere(tableName, criteria, parameters.ToArray());
            // The trailing SELECT 1 makes the scalar read return 1 from that select rather than a
            // count of deleted rows. The method therefore returns true once the batch runs,
            // whether or not any row matched.
            sqlToExecute += "; SELECT 1;";
            return DataProvider.Get.ExecuteScalarOld(connection, transaction, sqlToExecute, parameters.ToArray()) > 0;
        }
        #region Generic Methods

        /// <summary>
        /// Returns a list of objects of a given type from given string SQL query
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="SQLQuery"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<T> getObjectListFromSQL<T>(string SQLQuery, params DataParameter[] parameters) where T : class, new()
        {
            return this.getObjectListFromSQL<T>(null, SQLQuery, parameters);
        }

        /// <summary>
        /// Returns a list of objects of a given type from given SQL query
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="connection"></param>
        /// <param name="SQLQuery"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<T> getObjectListFromSQL<T>(ConnectionShuttle connection, string SQLQuery, params DataParameter[] parameters) where T : class, new()
        {
            // Every row object is created from typeof(T), so the cast to T always matches.
            return getObjectListFromSQL(typeof(T), connection, SQLQuery, parameters).Cast<T>().ToList();
        }

        /// <summary>
        /// Returns a list of objects of a given type from given details.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="connection"></param>
        /// <param name="tables"></param>
        /// <param name="selections"></param>
        /// <param name="where"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected List<T> getObjects<T>(ConnectionShuttle connection, string tables, string selections, string where, params DataParameter[] parameters) where T : class, new()
        {
            return getObjectListFromSQL<T>(connection, string.Format(getSQL_standard, tables, selections, where), parameters);
        }

        #endregion

        #region GetObjectListJoin
        /// <summary>
        /// Returns a list of type T from the supplied objectName and criteria.  Optional tableName to provide custom table/view mapping.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="tableName">(Optional)</param>
        /// <param name="joins">(Optional) List of <see cref="JoinParameters">JoinParameters</see>.</param>
        /// <param name="criteria">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>List of type T.</returns>
        public List<T> GetObjectListJoin<T>(string tableName, List<JoinParameters> joins, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectListJoin<T>(null, tableName, joins, criteria, parameters);
        }
        /// <summary>
        /// Returns a list of type T from the supplied criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="joins">List of <see cref="JoinParameters">JoinParameters</see></param>
        /// <param name="criteria">SQL where clause.</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>List of type T.</returns>
        public List<T> GetObjectListJoin<T>(List<JoinParameters> joins, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectListJoin<T>(null, string.Empty, joins, criteria, parameters);
        }
        /// <summary>
        /// Returns a list of type T from the supplied objectName and criteria.  Optional tableName to provide custom table/view mapping.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see> (Optional)</param>
        /// <param name="tableName">(Optional)</param>
        /// <param name="joins">(Optional) List of <see cref="JoinParameters">JoinParameters</see>.</param>
        /// <param name="criteria">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>List of type T.</returns>
        public List<T> GetObjectListJoin<T>(ConnectionShuttle connection, string tableName, List<JoinParameters> joins, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            // The table name defaults here before the join, selections and where clause are built,
            // so all three use the same table.
            if (string.IsNullOrEmpty(tableName))
                tableName = getTableName<T>();

            return getObjects<T>(connection, buildJoin(tableName, joins), buildSelections<T>(tableName), buildWhere(tableName, criteria, parameters), parameters);
        }
        /// <summary>
        /// Returns a list of type T from the supplied criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see></param>
        /// <param name="joins">List of <see cref="JoinParameters">JoinParameters</see></param>
        /// <param name="criteria">SQL where clause.</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>List of type T.</returns>
        public List<T> GetObjectListJoin<T>(ConnectionShuttle connection, List<JoinParameters> joins, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectListJoin<T>(connection, string.Empty, joins, criteria, parameters);
        }
        #endregion

        #region GetObjectList
        /// <summary>
        /// Returns a list of type T from the supplied objectName and criteria.  Optional tableName to provide custom table/view mapping.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="tableName">(Optional)</param>
        /// <param name="criteria">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>List of type T.</returns>
        public List<T> GetObjectList<T>(string tableName, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectListJoin<T>(tableName, null, criteria, parameters);
        }
        /// <summary>
        /// Returns a list of type T from the supplied criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="criteria">SQL where clause.</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>List of type T.</returns>
        public List<T> GetObjectList<T>(string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectListJoin<T>(string.Empty, null, criteria, parameters);
        }
        /// <summary>
        /// Returns a complete list of type T
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>List of type T.</returns>
        public List<T> GetObjectList<T>(params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectListJoin<T>(string.Empty, null, string.Empty, parameters);
        }
        /// <summary>
        /// Returns a list of type T from the supplied objectName and criteria.  Optional tableName to provide custom table/view mapping.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see> (Optional)</param>
        /// <param name="tableName">(Optional)</param>
        /// <param name="criteria">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>List of type T.</returns>
        public List<T> GetObjectList<T>(ConnectionShuttle connection, string tableName, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectListJoin<T>(connection, tableName, null, criteria, parameters);
        }
        /// <summary>
        /// Returns a list of type T from the supplied criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see> (Optional)</param>
        /// <param name="criteria">SQL where clause.</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>List of type T.</returns>
        public List<T> GetObjectList<T>(ConnectionShuttle connection, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectListJoin<T>(connection, string.Empty, null, criteria, parameters);
        }
        /// <summary>
        /// Returns a complete list of type T
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see> (Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns></returns>
        public List<T> GetObjectList<T>(ConnectionShuttle connection, params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectListJoin<T>(connection, string.Empty, null, string.Empty, parameters);
        }
        #endregion

        #region GetObjectListPartial
        /// <summary>
        /// Returns a list of type T from the supplied objectName and criteria.  Member name to select only property values from within the object.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="memberNames">Memeber names to select.</param>
        /// <param name="criteria"></param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>List of type T.</returns>
        public List<T> GetObjectListPartial<T>(List<string> memberNames, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectListPartial<T>(null, memberNames, criteria, parameters);
        }
        /// <summary>
        /// Returns a list of type T from the supplied objectName and criteria.  Member name to select only property values from within the object.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see> (Optional)</param>
        /// <param name="memberNames">Memeber names to select.</param>
        /// <param name="criteria"></param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>List of type T.</returns>
        public List<T> GetObjectListPartial<T>(ConnectionShuttle connection, List<string> memberNames, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            string tableName = this.getTableName<T>();
            // Both FROM and the column qualifier use T's mapped table. Only the members named in
            // memberNames are selected, and others on the returned objects keep their defaults.
            return getObjects<T>(connection, getTableName<T>(), getTableSelects(getMembers<T>(memberNames), tableName), buildWhere(tableName, criteria, parameters), parameters);
        }

        #endregion

        #region GetObject
        /// <summary>
        /// Returns object of type T from the supplied objectName and criteria.  Optional tableName to provide custom table/view mapping.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="tableName">(Optional)</param>
        /// <param name="criteria">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameters</see></param>
        /// <returns>Object of type T.</returns>
        public T GetObject<T>(string tableName, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetObject<T>(null, tableName, criteria, parameters);
        }
        /// <summary>
        /// Returns an object of type T identified with the given value.  (This method is useful when a table unique key is known.)
        /// Requires a class definition for T with TableUniqueKey attribute.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="instanceId">Primary key, table identifier value.</param>
        /// <param name="tableName">(Optional)</param>
        /// <returns>Object of type T.</returns>
        public T GetObject<T>(int instanceId, string tableName) where T : class, new()
        {
            // Get our tables key field ...
            KeyFieldProperty kfp = this.GetKeyFieldProperties(typeof(T).GetMembers());

            // The key column name is also the parameter name, so buildWhere generates `Id` = @Id
            // for instanceId 7.
            return this.GetObject<T>(null, tableName, string.Empty, new DataParameter(kfp.FieldName, instanceId));
        }
        /// <summary>
        /// Returns an object of type T identified with the given value.  (This method is useful when a table unique key is known.)
        /// Requires a class definition for T with TableUniqueKey attribute.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="instanceId">Primary key, table identifier value.</param>
        /// <returns>Object of type T.</returns>
        public T GetObject<T>(int instanceId) where T : class, new()
        {
            return this.GetObject<T>(null, instanceId, null);
        }
        /// <summary>
        /// Returns object of type T from the supplied objectName and criteria.  Optional tableName to provide custom table/view mapping.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="tableName">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>Object of type T.</returns>
        public T GetObject<T>(string tableName, params DataParameter[] parameters) where T : class, new()
        {
            return GetObject<T>(null, tableName, string.Empty, parameters);
        }
        /// <summary>
        /// Returns an object of type T, based on the parameter provided.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="parameters">(Optional)<see cref="DataParameter">DataParameter</see></param>
        /// <returns>Object of type T.</returns>
        public T GetObject<T>(params DataParameter[] parameters) where T : class, new()
        {
            return GetObject<T>(null, string.Empty, string.Empty, parameters);
        }

        /// <summary>
        /// Returns an object of type T identified with the given value.  (This method is useful when a table unique key is known.)
        /// Requires a class definition for T with TableUniqueKey attribute.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see></param>
        /// <param name="instanceId">Primary key, table identifier value.</param>
        /// <param name="tableName">(Optional)</param>
        /// <returns>Object of type T.</returns>
        public T GetObject<T>(ConnectionShuttle connection, int instanceId, string tableName) where T : class, new()
        {
            // Get our tables key field ...
            KeyFieldProperty kfp = this.GetKeyFieldProperties(typeof(T).GetMembers());

            return this.GetObject<T>(connection, tableName, string.Empty, new DataParameter(kfp.FieldName, instanceId));
        }
        /// <summary>
        /// Returns an object of type T identified with the given value.  (This method is useful when a table unique key is known.)
        /// Requires a class definition for T with TableUniqueKey attribute.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see></param>
        /// <param name="instanceId">Primary key, table identifier value.</param>
        /// <returns>Object of type T.</returns>
        public T GetObject<T>(ConnectionShuttle connection, int instanceId) where T : class, new()
        {
            return this.GetObject<T>(connection, instanceId, null);
        }
        /// <summary>
        /// Returns object of type T from the supplied objectName and criteria.  Optional tableName to provide custom table/view mapping.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see></param>
        /// <param name="tableName">(Optional)</param>
        /// <param name="criteria">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>Object of type T.</returns>
        public T GetObject<T>(ConnectionShuttle connection, string tableName, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            // A table name supplied here overrides the mapping. The selections are still built
            // from T's member attributes.
            if (string.IsNullOrEmpty(tableName))
                tableName = getTableName<T>();

            return GetObjectJoin<T>(connection, tableName, null, criteria, parameters);
        }
        /// <summary>
        /// Returns an object of type T, based on the parameter provided.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see></param>
        /// <param name="tableName">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>Object of type T.</returns>
        public T GetObject<T>(ConnectionShuttle connection, string tableName, params DataParameter[] parameters) where T : class, new()
        {
            return GetObject<T>(connection, tableName, string.Empty, parameters);
        }
        /// <summary>
        /// Returns an object of type T, based on the parameter provided.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see></param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>Object of type T.</returns>
        public T GetObject<T>(ConnectionShuttle connection, params DataParameter[] parameters) where T : class, new()
        {
            return GetObject<T>(connection, string.Empty, string.Empty, parameters);
        }
        #endregion

        #region GetObjectJoin
        /// <summary>
        /// Returns an object of type T.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="tableName"></param>
        /// <param name="joins">(Optional) List of <see cref="JoinParameters">JoinParameters</see>.</param>
        /// <param name="criteria"></param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>A type of T.</returns>
        public T GetObjectJoin<T>(string tableName, List<JoinParameters> joins, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectJoin<T>(null, tableName, joins, criteria, parameters);
        }
        /// <summary>
        /// Returns an object of type T.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="joins">(Optional) List of <see cref="JoinParameters">JoinParameters</see>.</param>
        /// <param name="criteria">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>A type of T</returns>
        public T GetObjectJoin<T>(List<JoinParameters> joins, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectJoin<T>(null, string.Empty, joins, criteria, parameters);
        }
        /// <summary>
        /// Returns an object of type T.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see></param>
        /// <param name="tableName"></param>
        /// <param name="joins">(Optional) List of <see cref="JoinParameters">JoinParameters</see>.</param>
        /// <param name="criteria"></param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>A type of T.</returns>
        public T GetObjectJoin<T>(ConnectionShuttle connection, string tableName, List<JoinParameters> joins, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            if (string.IsNullOrEmpty(tableName))
                tableName = getTableName<T>();
            try
            {
                // First throws on an empty result, and that throw is caught here. No match, and
                // any query failure, both give null rather than an exception.
                return getObjects<T>(connection, buildJoin(tableName, joins), buildSelections<T>(tableName), buildWhere(tableName, criteria, parameters), parameters).First();
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Returns an object of type T.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see></param>
        /// <param name="joins">(Optional) List of <see cref="JoinParameters">JoinParameters</see>.</param>
        /// <param name="criteria"></param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>A type of T.</returns>
        public T GetObjectJoin<T>(ConnectionShuttle connection, List<JoinParameters> joins, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectJoin<T>(connection, string.Empty, joins, criteria, parameters);
        }

        #endregion

        #region GetObjectMember
        /// <summary>
        /// Returns a object member value based with the supplied criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="memberName">Object member name within the object to return.</param>
        /// <param name="tableName">(Optional)</param>
        /// <param name="criteria">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>Object member value.</returns>
        public object GetObjectMember<T>(string memberName, string tableName, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectMember<T>(null, memberName, tableName, criteria, parameters);
        }
        /// <summary>
        /// Returns an object member value based with the supplied criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="instanceId">Primary key, table identifier value.</param>
        /// <param name="memberName">Object member name within the object to return.</param>
        /// <returns>Object member value.</returns>
        public object GetObjectMember<T>(int instanceId, string memberName) where T : class, new()
        {
            // Get our tables key field ...
            KeyFieldProperty kfp = this.GetKeyFieldProperties(typeof(T).GetMembers());
            return GetObjectMember<T>(null, memberName, string.Empty, string.Empty, new DataParameter(kfp.FieldName, instanceId));
        }
        /// <summary>
        /// Returns an object member value based with the supplied criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="memberName">Object member name within the object to return.</param>
        /// <param name="criteria"></param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>Object member value.</returns>
        public object GetObjectMember<T>(string memberName, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectMember<T>(null, memberName, string.Empty, criteria, parameters);
        }
        /// <summary>
        /// Returns an object member value based with the supplied criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see></param>
        /// <param name="memberName">Object member name within the object to return.</param>
        /// <param name="tableName"></param>
        /// <param name="criteria"></param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>Object member value.</returns>
        public object GetObjectMember<T>(ConnectionShuttle connection, string memberName, string tableName, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            if (string.IsNullOrEmpty(tableName))
                tableName = getTableName<T>();

            // Only one value is returned, from the first row as DataProvider.getValue reads it.
            // The column is qualified by tableName, e.g. "SELECT Person.Name FROM Person WHERE
            // `Id` = @Id".
            return DataProvider.Get.getValue(connection, null, string.Format(getSQL_standard, tableName, getTableSelects(getMember<T>(memberName), tableName), buildWhere(tableName, criteria, parameters)), parameters);
        }
        /// <summary>
        /// Returns an object member value based with the supplied criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see></param>
        /// <param name="instanceId">Primary key, table identifier value.</param>
        /// <param name="memberName">Object member name within the object to return.</param>
        /// <returns>Object member value.</returns>
        public object GetObjectMember<T>(ConnectionShuttle connection, int instanceId, string memberName) where T : class, new()
        {
            // Get our tables key field ...
            KeyFieldProperty kfp = this.GetKeyFieldProperties(typeof(T).GetMembers());
            return GetObjectMember<T>(connection, memberName, string.Empty, string.Empty, new DataParameter(kfp.FieldName, instanceId));
        }
        /// <summary>
        /// Returns an object member value based with the supplied criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see></param>
        /// <param name="memberName">Object member name within the object to return.</param>
        /// <param name="criteria"></param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>Object member value.</returns>
        public object GetObjectMember<T>(ConnectionShuttle connection, string memberName, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectMember<T>(connection, memberName, string.Empty, criteria, parameters);
        }
        #endregion

        #region GetCount
        /// <summary>
        /// Returns a count based on the supplied criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return count of.</typeparam>
        /// <param name="tableName"></param>
        /// <param name="criteria">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns></returns>
        public int GetCount<T>(string tableName, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetCountJoin<T>(null, tableName, null, criteria, parameters);
        }
        /// <summary>
        /// Returns a count based on the supplied criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return count of.</typeparam>
        /// <param name="tableName"></param>
        /// <param name="joins">(Optional) List of <see cref="JoinParameters">JoinParameters</see>.</param>
        /// <param name="criteria">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns></returns>
        public int GetCountJoin<T>(string tableName, List<JoinParameters> joins, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetCountJoin<T>(null, tableName, joins, criteria, parameters);
        }
        /// <summary>
        /// Returns a count based on the supplied criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return count of.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see></param>
        /// <param name="tableName"></param>
        /// <param name="criteria">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns></returns>
        public int GetCount<T>(ConnectionShuttle connection, string tableName, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetCountJoin<T>(connection, tableName, null, criteria, parameters);
        }
        /// <summary>
        /// Returns a count based on the supplied criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of object to return count of.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see></param>
        /// <param name="tableName"></param>
        /// <param name="joins">(Optional) List of <see cref="JoinParameters">JoinParameters</see>.</param>
        /// <param name="criteria">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns></returns>
        public int GetCountJoin<T>(ConnectionShuttle connection, string tableName, List<JoinParameters> joins, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            if (string.IsNullOrEmpty(tableName))
                tableName = getTableName<T>();

            // For example, "SELECT count(*) FROM Person WHERE `Age` = @Age".
            string SqlQuery = string.Format(getSQL_count, buildJoin(tableName, joins), "*", buildWhere(tableName, criteria, parameters));

            try
            {
                int count = Convert.ToInt32(DataProvider.Get.getValue(connection, null, SqlQuery, parameters));
                return (count);
            }
            catch
            {
                // Any failure, including a bad table name or a failed connection, reads as a count
                // of zero, so zero does not prove the table is empty.
                return (0);
            }
        }
        #endregion

        #region GetTop
        /// <summary>
        /// Returns a list of the specified amount of objects from the given table/criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of objects to return list of.</typeparam>
        /// <param name="amountOfRows">Amount of items to return in the list.</param>
        /// <param name="tableName"></param>
        /// <param name="criteria">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>List of type T.</returns>
        public List<T> GetTop<T>(int amountOfRows, string tableName, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetTopJoin<T>(null, amountOfRows, tableName, null, criteria, parameters);
        }
        /// <summary>
        /// Returns a list of the specified amount of objects from the given table/joins/criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of objects to return list of.</typeparam>
        /// <param name="amountOfRows">Amount of items to return in the list.</param>
        /// <param name="tableName"></param>
        /// <param name="joins">(Optional) List of <see cref="JoinParameters">JoinParameters</see>.</param>
        /// <param name="criteria">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>List of type T.</returns>
        public List<T> GetTopJoin<T>(int amountOfRows, string tableName, List<JoinParameters> joins, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetTopJoin<T>(null, amountOfRows, tableName, joins, criteria, parameters);
        }

        /// <summary>
        /// Returns a list of the specified amount of objects from the given table/criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of objects to return list of.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see></param>
        /// <param name="amountOfRows">Amount of items to return in the list.</param>
        /// <param name="tableName"></param>
        /// <param name="criteria">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>List of type T.</returns>
        public List<T> GetTop<T>(ConnectionShuttle connection, int amountOfRows, string tableName, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return GetTopJoin<T>(connection, amountOfRows, tableName, null, criteria, parameters);
        }
        /// <summary>
        /// Returns a list of the specified amount of objects from the given table/joins/criteria.
        /// </summary>
        /// <typeparam name="T">Coded class type of objects to return list of.</typeparam>
        /// <param name="connection"><see cref="ConnectionShuttle">ConnectionShuttle</see></param>
        /// <param name="amountOfRows">Amount of items to return in the list.</param>
        /// <param name="tableName"></param>
        /// <param name="joins">(Optional) List of <see cref="JoinParameters">JoinParameters</see>.</param>
        /// <param name="criteria">(Optional)</param>
        /// <param name="parameters">(Optional) <see cref="DataParameter">DataParameter</see></param>
        /// <returns>List of type T.</returns>
        public List<T> GetTopJoin<T>(ConnectionShuttle connection, int amountOfRows, string tableName, List<JoinParameters> joins, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            if (string.IsNullOrEmpty(tableName))
                tableName = getTableName<T>();

            // The row limit is placed at the end with LIMIT, e.g. "SELECT Person.Name FROM Person
            // WHERE ... LIMIT 10". This syntax suits MySQL and SQLite.
            string sqlToExecute = string.Format(getSQL_top, new object[] {
                buildJoin(tableName, joins),
                buildSelections<T>(tableName),
                buildWhere(tableName, criteria, parameters),
                amountOfRows.ToString()
            });

            return getObjectListFromSQL<T>(connection, sqlToExecute, parameters);
        }
        #endregion
        #endregion

        #region old Save Object

        /// <summary>
        /// Saves the given objet to the table specified. 
        /// Saves object into Database table
        /// </summary>
        /// <param name="objectToSave">Object to save to table</param>
        /// <param name="parent">Object's parent</param>
        /// <param name="tableName">Table to save it to</param>
        /// <returns></returns>
        [Obsolete("This method has been deprecated, please use InsertObject()")]
        public int SaveObject(object objectToSave, object parent, string tableName)
        {
            return SaveObject(null, null, objectToSave, parent, tableName);
        }
        /// <summary>
        /// Saves the given objet to the table specified. 
        /// Saves object into Database table
        /// </summary>
        /// <param name="objectToSave">Object to save to table</param>
        /// <param name="parent">Object's parent</param>
        /// <returns></returns>
        [Obsolete("This method has been deprecated, please use InsertObject()")]
        public int SaveObject(object objectToSave, object parent)
        {
            return SaveObject(null, null, objectToSave, parent, null);
        }
        /// <summary>
        /// Saves the given objet to the table specified. 
        /// Saves object into Database table
        /// </summary>
        /// <param name="objectToSave">Object to save to table</param>
        /// <returns></returns>
        [Obsolete("This method has been deprecated, please use InsertObject()")]
        public int SaveObject(object objectToSave)
        {
            return SaveObject(null, null, objectToSave, null, null);
        }
        /// <summary>
        /// Saves the given objet to the table specified. 
        /// Saves object into Database table
        /// </summary>
        /// <remarks>
        /// 1st Param: (Optional) Connection pool chosen for particular data layer.
        /// 2nd Param: (Optional) Data layer transaction.
        /// 3rd Param: Object to save to table.
        /// 4th Param: (Optional) Parent if suitable.
        /// 5th Param: (Optional) Specify table to save parent type object to.
        /// </remarks>
        /// <param name="connection">(Optional) Connection pool chosen for particular data layer</param>
        /// <param name="transaction">(Optional) Data layer transaction</param>
        /// <param name="objectToSave">Save to table</param>
        /// <param name="parent">(Optional) Parent if suitable</param>
        /// <param name="tableName">(Optional) Specify table to save parent type object to</param>
        /// <returns></returns>
        [Obsolete("This method has been deprecated, please use InsertObject()")]
        public int SaveObject(ConnectionShuttle connection, IDbTransaction transaction, object objectToSave, object parent, string tableName)
        {
            int saveObjectID = -1;

            // This delegates to the same insert used by InsertObject, so it returns the new row's
            // identity from LAST_INSERT_ID().
            saveObjectID = insertObjectToTable(connection, transaction, objectToSave, parent, tableName);

            return saveObjectID;
        }

        /// <summary>
        /// Saves the given objet to the table specified. 
        /// Saves object into Database table
        /// </summary>
        /// <param name="connection">(Optional) Connection pool chosen for particular data layer</param>
        /// <param name="transaction">(Optional) Data layer transaction</param>
        /// <param name="objectToSave">Save to table</param>
        /// <param name="parent">(Optional) Parent if suitable</param>
        /// <returns></returns>
        [Obsolete("This method has been deprecated, please use InsertObject()")]
        public int SaveObject(ConnectionShuttle connection, IDbTransaction transaction, object objectToSave, object parent)
        {
            return SaveObject(connection, transaction, objectToSave, parent, null);
        }
        /// <summary>
        /// Saves the given objet to the table specified. 
        /// Saves object into Database table
        /// </summary>
        /// <param name="connection">(Optional) Connection pool chosen for particular data layer</param>
        /// <param name="transaction">(Optional) Data layer transaction</param>
        /// <param name="objectToSave">Save to table</param>
        /// <returns></returns>
        [Obsolete("This method has been deprecated, please use InsertObject()")]
        public int SaveObject(ConnectionShuttle connection, IDbTransaction transaction, object objectToSave)
        {
            return SaveObject(connection, transaction, objectToSave, null, null);
        }
        /// <summary>
        /// Saves a list of object of type T to the underlying database.
        /// </summary>
        /// <remarks>Each object of type T must have a class defintion with table mapping information.</remarks>
        /// <remarks>Object will be updated or inserted based on the following criteria: The key fields, once declared, which have been assigned a value greater than 0 will be updated, otherwise insert.</remarks>
        /// <typeparam name="T">Class type of objects to save.</typeparam>
        /// <param name="connection"> <see cref="ConnectionShuttle">ConnectionShuttle</see></param>
        /// <param name="transaction">Transaction to save within.</param>
        /// <param name="objectsToSave">List of objects to save.</param>
        public void SaveObjectList<T>(ConnectionShuttle connection, IDbTransaction transaction, List<T> objectsToSave) where T : class, new()
        {
            // Every object in the list is written to T's mapped table, even when an object's
            // runtime type is a subclass with a different mapping.
            string tableName = getTableName(typeof(T));
            string sqlToExecute = "";
            List<DataParameter> dataparameters = new List<DataParameter>();
            int seedIncrimenter = 0;

            // For each object, build a SQL insert statement ...
            foreach (T obj in objectsToSave)
            {
                object objectToSave = obj;
                // The counter starts at 1 for the first object. It is appended to every parameter
                // name in that object's statement, so many statements can share one command
                // without their parameter names clashing. For example, field Name on the third
                // object becomes @Name3 and its key becomes @ID3.
                seedIncrimenter++;

                // Determine if object needs to be inserted or updated ...
                KeyFieldProperty kfp = DataLayer.Get.GetKeyFieldProperties(objectToSave.GetType().GetMembers(), objectToSave);

                // GetKeyFieldProperties throws for a keyless type, so the null check here is a
                // second guard.
                if (kfp == null)
                    throw new Exception("Could not get key fields");

                // A key value above zero means the row already exists and gets an UPDATE. A null
                // key, or a key of zero or less, gets an INSERT. The key is read with int.Parse on
                // its string form, so a key that is not a whole number throws a FormatException
                // before any SQL runs.
                if (kfp.Value != null && int.Parse(kfp.Value.ToString()) > 0)
                    sqlToExecute += string.Format("{0}", updateStatementBuild(objectToSave, seedIncrimenter.ToString(), tableName, dataparameters));
                else
                    sqlToExecute += string.Format("{0}", insertStatementBuild(objectToSave, seedIncrimenter.ToString(), tableName, dataparameters));
            }

            try
            {
                // Execute the command ...
                DataProvider.Get.ExecuteNonQuery(connection, transaction, sqlToExecute, dataparameters.ToArray());
            }
            catch (Exception e)
            {
                // Only the inner message survives this rethrow; the generic overload drops the
                // inner stack trace.
                throw new Exception("Update statement failed: " + e.Message);
            }
        }

        public void SaveObjectList(Type type, ConnectionShuttle connection, IDbTransaction transaction, List<object> objectsToSave)
        {
            // The table comes from the type argument, so every object in the list is written to
            // that one table.
            string tableName = getTableName(type);
            string sqlToExecute = "";
            List<DataParameter> dataparameters = new List<DataParameter>();
            int seedIncrimenter = 0;

            // For each object, build a SQL insert statement ...
            foreach (object obj in objectsToSave)
            {
                object objectToSave = obj;
                // The seed suffix keeps the parameter names of each object's statement apart
                // inside the single batched command.
                seedIncrimenter++;

                // Determine if object needs to be inserted or updated ...
                KeyFieldProperty kfp = DataLayer.Get.GetKeyFieldProperties(objectToSave.GetType().GetMembers(), objectToSave);

                if (kfp == null)
                    throw new Exception("Could not get key fields");

                // Same rule as the generic overload: a key above zero gives an update, anything
                // else gives an insert, and a key that is not numeric makes int.Parse throw.
                if (kfp.Value != null && int.Parse(kfp.Value.ToString()) > 0)
                    sqlToExecute += string.Format("{0}", updateStatementBuild(objectToSave, seedIncrimenter.ToString(), tableName, dataparameters));
                else
                    sqlToExecute += string.Format("{0}", insertStatementBuild(objectToSave, seedIncrimenter.ToString(), tableName, dataparameters));
            }

            try
            {
                // Execute the command ...
                DataProvider.Get.ExecuteNonQuery(connection, transaction, sqlToExecute, dataparameters.ToArray());
            }
            catch (Exception e)
            {
                // Unlike the generic overload, this one includes the full text of the inner
                // exception, stack trace included, in the new message.
                throw new Exception("Update statement failed: " + e);
            }
        }

        /// <summary>
        /// Builds SQL insert statement.
        /// </summary>
        /// <remarks>Expects to receive a connection, transaction, object of any type, optional parent and optional table to save to. Object must have either a table attribute of its own or given greater specificity in a table argument. </remarks>
        /// <param name="sourceObject">Full object to save</param>
        /// <param name="seed">Seed parameter for data parameter name</param>
        /// <param name="tableName">Targer table name.</param>
        /// <param name="parameters">Out parameter.</param>
        /// <returns></returns>
        protected string insertStatementBuild(object sourceObject, string seed, string tableName, List<DataParameter> parameters)
        {
            // Object type
            Type type = sourceObject.GetType();

            // Get all the members where they're fields or properties ...
            MemberInfo[] members = type.GetMembers();

            // The statement to insert ...
            string statementTemplate = "INSERT INTO {0} ({1}) VALUES ({2});";
            object memberValue = null;
            string memberValue_stringWorkingArea = "";

            // The building blocks of the stateent ...
            StringBuilder parametersToStatement = new StringBuilder();
            StringBuilder fieldNamesToStatement = new StringBuilder();

            if (string.IsNullOrEmpty(tableName))
                tableName = getTableName(type);

            // Iterate through all members ...
            foreach (MemberInfo member in members)
            {
                // Check to see if member is a property or type, otherwise we don't want to know aboiut em ...
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    DataMappingAttribute[] memberMapping_attributes = null;

                    if (member is FieldInfo)
                    {
                        FieldInfo fieldInfo_member = member as FieldInfo;
                        memberMapping_attributes = fieldInfo_member.GetCustomAttributes(typeof(DataMappingAttribute), false) as DataMappingAttribute[];
                        // The value is read for every property or field, mapped or not. A property
                        // with no public getter or with index parameters would throw here.
                        memberValue = fieldInfo_member.GetValue(sourceObject);
                    }
                    else if (member is PropertyInfo)
                    {
                        PropertyInfo propertyInfo_member = member as PropertyInfo;
                        memberMapping_attributes = propertyInfo_member.GetCustomAttributes(typeof(DataMappingAttribute), false) as DataMappingAttribute[];
                        memberValue = propertyInfo_member.GetValue(sourceObject, null);
                    }

                    // An insert includes a mapped member only when the mapping is writable and
                    // either names no table or names exactly the target table. Non-writable
                    // members, such as an identity column, are left for the database to fill.
                    foreach (DataMappingAttribute dataMapping_attribute in memberMapping_attributes)
                    {
                        if (dataMapping_attribute.CanWrite &&
                            ((string.IsNullOrEmpty(dataMapping_attribute.TableName)) || dataMapping_attribute.TableName.Equals(tableName)))
                        {
                            fieldNamesToStatement.Append((fieldNamesToStatement.Length > 0 ? ", " : "") + string.Format(getSQL_fieldName, dataMapping_attribute.FieldName));
                            parametersToStatement.Append((parametersToStatement.Length > 0 ? ", " : "") + string.Format(getSQL_variable, dataMapping_attribute.FieldName + seed));

                            // The string check also excludes null, because 'is' is false for a
                            // null reference. Only non-null strings are trimmed, and other values
                            // pass through unchanged.
                            if (memberValue is string && memberValue != null)
                            {
                                // Remove empty space, bug in sqlite.
                                memberValue_stringWorkingArea = memberValue.ToString();
                                // Leading and trailing whitespace is stripped from every mapped
                                // string before it is stored. A value that is only spaces is
                                // stored as an empty string.
                                memberValue = memberValue_stringWorkingArea.Trim();
                            }

                            // OK. Add parameter
                            parameters.Add(new DataParameter(dataMapping_attribute.FieldName + seed, memberValue, DataParameter.ParamDirection.Input));
                        }
                    }

                }
            }

            // For example, a Person with writable Name and Age and seed "2" gives "INSERT INTO
            // Person (`Name`, `Age`) VALUES (@Name2, @Age2);".
            return string.Format(statementTemplate, tableName, fieldNamesToStatement.ToString(), parametersToStatement.ToString());
        }

        /// <summary>
        /// Builds SQL update statment, includes an output parameter.
        /// </summary>
        /// <param name="sourceObject"></param>
        /// <param name="seed"></param>
        /// <param name="tableName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        protected string updateStatementBuild(object sourceObject, string seed, string tableName, List<DataParameter> parameters)
        {
            // Object type
            Type type = sourceObject.GetType();

            // Get all the members where they're fields or properties ...
            MemberInfo[] members = sourceObject.GetType().GetMembers();

            // The statement to insert ...
            string statementTemplate = "UPDATE {0} SET {1} WHERE {2} = @ID{3};";
            object memberValue = null;
            string memberValue_stringWorkingArea = "";

            // The building blocks of the stateent ...
            StringBuilder parametersToStatement = new StringBuilder();
            StringBuilder fieldNamesToStatement = new StringBuilder();
            string key_fieldname = string.Empty;

            KeyFieldProperty key_field = null;

            // Make a list out of it ...
            key_field = this.GetKeyFieldProperties(sourceObject);

            // Get table name from the class attribute ...
            TableMappingAttribute[] tableMapping_attributes = type.GetCustomAttributes(typeof(TableMappingAttribute), false) as TableMappingAttribute[];


            // A table name passed in wins. Otherwise the name comes from the class attribute only
            // when there is exactly one, and any other count falls through to the exception below.
            if (string.IsNullOrEmpty(tableName))
                if (tableMapping_attributes.Length == 1)
                    tableName = tableMapping_attributes[0].TableName;

            if (string.IsNullOrEmpty(tableName))
            {
                WELROBEXLog.Error("Could not discover tablename for update statement, trying to update object " + type.ToString());
                throw new Exception("Could not discover tablename");
            }


            // Iterate through all members ...
            foreach (MemberInfo member in members)
            {
                // Check to see if member is a property or type, otherwise we don't want to know aboiut em ...
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    DataMappingAttribute[] memberMapping_attributes = null;

                    if (member is FieldInfo)
                    {
                        FieldInfo fieldInfo_member = member as FieldInfo;
                        memberMapping_attributes = fieldInfo_member.GetCustomAttributes(typeof(DataMappingAttribute), false) as DataMappingAttribute[];
                        // The value is read only for mapped members. memberValue otherwise keeps
                        // its previous value, but it is only used inside the mapped-attribute
                        // loop.
                        if (memberMapping_attributes != null && memberMapping_attributes.Count() > 0)
                            memberValue = fieldInfo_member.GetValue(sourceObject);
                    }
                    else if (member is PropertyInfo)
                    {
                        PropertyInfo propertyInfo_member = member as PropertyInfo;
                        memberMapping_attributes = propertyInfo_member.GetCustomAttributes(typeof(DataMappingAttribute), false) as DataMappingAttribute[];
                        if (memberMapping_attributes != null && memberMapping_attributes.Count() > 0)
                            memberValue = propertyInfo_member.GetValue(sourceObject, null);
                    }

                    foreach (DataMappingAttribute dataMapping_attribute in memberMapping_attributes)
                    {
                        // An update also needs CanUpdate, so a column can be written on insert and
                        // still be kept out of later UPDATE statements.
                        if (dataMapping_attribute.CanWrite && dataMapping_attribute.CanUpdate &&
                            ((string.IsNullOrEmpty(dataMapping_attribute.TableName)) || dataMapping_attribute.TableName.Equals(tableName)))
                        {
                            fieldNamesToStatement.Append((fieldNamesToStatement.Length > 0 ? ", " : "") + string.Format(getSQL_fieldName, dataMapping_attribute.FieldName));
                            fieldNamesToStatement.Append(" = " + string.Format(getSQL_variable, dataMapping_attribute.FieldName + seed));

                            if (memberValue is string && memberValue != null)
                            {
                                // Remove empty space, bug in sqlite.
                                memberValue_stringWorkingArea = memberValue.ToString();
                                memberValue = memberValue_stringWorkingArea.Trim();
                            }

                            // OK. Add parameter
                            parameters.Add(new DataParameter(dataMapping_attribute.FieldName + seed, memberValue, DataParameter.ParamDirection.Input));
                        }
                    }
                }
            }

            if (key_field != null)
            {
                key_fieldname += key_field.FieldName;
                // The key is bound as "ID" plus the seed, e.g. @ID2, and not under its column
                // name. It can therefore sit alongside an updatable column of the same name.
                parameters.Add(new DataParameter("ID" + seed, key_field.Value, DataParameter.ParamDirection.Input));
            }
            else
            {
                WELROBEXLog.Error("Update statement failed. Could not discover key fields. Trying to update object " + type.ToString());
                throw new Exception("Update statement could not discover key fields");
            }

            // For example, seed "2" on a Person keyed by Id gives "UPDATE Person SET `Name` =
            // @Name2, `Age` = @Age2 WHERE Id = @ID2;". The key column is not quoted.
            return string.Format(statementTemplate, tableName, fieldNamesToStatement.ToString(), key_fieldname, seed);
        }
        #endregion

        #region Save Methods
        /// <summary>
        /// Inserts an object (of any type) into a new record in the undelying database.  
        /// </summary>
        /// <param name="objectToSave">Object to insert into database.</param>
        /// <param name="parent">(Optional) Object's parent.</param>
        /// <param name="tableName">(Optional) Overide table name.</param>
        /// <returns>Insert's indentification.</returns>
        public int InsertObject(object objectToSave, object parent, string tableName)
        {
            return InsertObject(null, null, objectToSave, parent, tableName);
        }
        /// <summary>
        /// Inserts an object (of any type) into a new record in the undelying database.  
        /// </summary>
        /// <param name="objectToSave">Object to insert into database.</param>
        /// <param name="parent">(Optional) Object's parent.</param>
        /// <returns>Insert's indentification.</returns>
        public int InsertObject(object objectToSave, object parent)
        {
            return InsertObject(null, null, objectToSave, parent, null);
        }
        /// <summary>
        /// Inserts an object (of any type) into a new record in the undelying database.  
        /// </summary>
        /// <param name="objectToSave">Object to insert into database.</param>
        /// <returns></returns>
        public int InsertObject(object objectToSave)
        {
            return InsertObject(null, null, objectToSave, null, null);
        }
        /// <summary>
        /// Inserts an object (of any type) into a new record in the undelying database.  
        /// </summary>
        /// <remarks> Object (objectToSave) must be populated, including mandatory Database fields.</remarks>
        /// <param name="connection">(Optional) Connection pool chosen for particular data layer.</param>
        /// <param name="transaction">(Optional) Data layer transaction.</param>
        /// <param name="objectToSave">Object to insert into database.</param>
        /// <param name="parent">(Optional) Object's parent.</param>
        /// <param name="tableName">(Optional) Overide table name.</param>
        /// <returns>Insert's indentification.</returns>
        public int InsertObject(ConnectionShuttle connection, IDbTransaction transaction, object objectToSave, object parent, string tableName)
        {
            int saveObjectID = -1;

            // The returned number is the scalar from LAST_INSERT_ID(), the identity of the
            // inserted row.
            saveObjectID = insertObjectToTable(connection, transaction, objectToSave, parent, tableName);

            return saveObjectID;
        }
        /// <summary>
        /// Inserts an object (of any type) into a new record in the undelying database.  
        /// </summary>
        /// <param name="connection">(Optional) Connection pool chosen for particular data layer.</param>
        /// <param name="transaction">(Optional) Data layer transaction.</param>
        /// <param name="objectToSave">Object to insert into database.</param>
        /// <param name="parent">(Optional) Object's parent.</param>
        /// <returns>Insert's indentification.</returns>
        public int InsertObject(ConnectionShuttle connection, IDbTransaction transaction, object objectToSave, object parent)
        {
            return InsertObject(connection, transaction, objectToSave, parent, null);
        }
        /// <summary>
        /// Inserts an object (of any type) into a new record in the undelying database.  
        /// </summary>
        /// <param name="connection">(Optional) Connection pool chosen for particular data layer.</param>
        /// <param name="transaction">(Optional) Data layer transaction.</param>
        /// <param name="objectToSave">Object to insert into database.</param>
        /// <returns>Insert's indentification.</returns>
        public int InsertObject(ConnectionShuttle connection, IDbTransaction transaction, object objectToSave)
        {
            return InsertObject(connection, transaction, objectToSave, null, null);
        }

        /// <summary>
        /// Updates an object (of any type) in a new record in the undelying database.
        /// </summary>
        /// <param name="objectToUpdate">Object to update in database.</param>
        /// <param name="tableName">(Optional) Overide table name.</param>
        /// <returns>Updated indentification.</returns>
        public int UpdateObject(object objectToUpdate, string tableName)
        {
            return UpdateObject(null, null, objectToUpdate, tableName);
        }
        /// <summary>
        /// Updates an object (of any type) in a new record in the undelying database.
        /// </summary>
        /// <param name="objectToUpdate">Object to update in database.</param>
        /// <returns>Updated indentification.</returns>
        public int UpdateObject(object objectToUpdate)
        {
            return UpdateObject(null, null, objectToUpdate, null);
        }
        /// <summary>
        /// Updates an object (of any type) in a new record in the undelying database.
        /// </summary>
        /// <remarks> Object (objectToUpdate) must be populated, including key field and mandatory Database fields.</remarks>
        /// <param name="connection">(Optional) Connection pool chosen for particular data layer.</param>
        /// <param name="transaction">(Optional) Data layer transaction.</param>
        /// <param name="objectToUpdate">Object to update in database.</param>
        /// <param name="tableName">(Optional) Overide table name.</param>
        /// <returns>Updated indentification.</returns>
        public int UpdateObject(ConnectionShuttle connection, IDbTransaction transaction, object objectToUpdate, string tableName)
        {
            int updateObjectId = -1;

            // The returned value is the number of rows affected, not a key.
            updateObjectId = updateObjectInTable(connection, transaction, objectToUpdate, tableName);

            return updateObjectId;
        }
        /// <summary>
        /// Updates an object (of any type) in a new record in the undelying database.
        /// </summary>
        /// <param name="connection">(Optional) Connection pool chosen for particular data layer.</param>
        /// <param name="transaction">(Optional) Data layer transaction.</param>
        /// <param name="objectToUpdate">Object to update in database.</param>
        /// <returns>Updated indentification.</returns>
        public int UpdateObject(ConnectionShuttle connection, IDbTransaction transaction, object objectToUpdate)
        {
            return UpdateObject(connection, transaction, objectToUpdate, null);
        }
        /// <summary>
        /// Updates a single member of the records matching the supplied criteria.
        /// </summary>
        /// <returns>Updated indentification.</returns>
        public int UpdateObjectMember<T>(string memberName, DataParameter updateTo, string tableName, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return UpdateObjectMember<T>(null, null, memberName, updateTo, tableName, criteria, parameters);
        }
        /// <summary>
        /// Updates a single member of the records matching the supplied criteria.
        /// </summary>
        /// <returns>Updated indentification.</returns>
        public int UpdateObjectMember<T>(string memberName, DataParameter updateTo, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return UpdateObjectMember<T>(null, null, memberName, updateTo, string.Empty, criteria, parameters);
        }
        /// <summary>
        /// Updates a single member of the record identified with the given key value.
        /// </summary>
        /// <returns>Updated indentification.</returns>
        public int UpdateObjectMember<T>(int instanceId, string memberName, string tableName, DataParameter updateTo) where T : class, new()
        {
            return UpdateObjectMember<T>(null, null, instanceId, memberName, tableName, updateTo);
        }
        /// <summary>
        /// Updates a single member of the record identified with the given key value.
        /// </summary>
        /// <returns>Updated indentification.</returns>
        public int UpdateObjectMember<T>(int instanceId, string memberName, DataParameter updateTo) where T : class, new()
        {
            return UpdateObjectMember<T>(null, null, instanceId, memberName, string.Empty, updateTo);
        }
        /// <summary>
        /// Updates a single member of the records matching the supplied criteria.
        /// </summary>
        /// <param name="connection">(Optional) Connection pool chosen for particular data layer.</param>
        /// <param name="transaction">(Optional) Data layer transaction.</param>
        /// <param name="tableName">(Optional) Overide table name.</param>
        /// <returns>Updated indentification.</returns>
        public int UpdateObjectMember<T>(ConnectionShuttle connection, IDbTransaction transaction, string memberName, DataParameter updateTo, string tableName, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            if (string.IsNullOrEmpty(tableName))
                tableName = this.getTableName<T>();

            List<string> memberNames = new List<string>();
            memberNames.Add(memberName);

            // A member name that does not exist on T yields an empty column list, which produces
            // "SET =@..." in the statement.
            string memberSelection = getTableSelects(this.getMembers<T>(memberNames), tableName);
            // The column comes from getTableSelects, so it is table-qualified, and the value binds
            // under updateTo.Name. For example, "UPDATE Person SET Person.Status=@NewStatus WHERE
            // `Id` = @Id".
            string sqlToExecute = string.Format("UPDATE {0} SET {1}=@{2}", tableName, memberSelection, updateTo.Name);

            sqlToExecute += buildWhere(tableName, criteria, parameters);

            // updateTo is appended after the filter parameters, so every parameter in the WHERE
            // clause and the new value travel together. updateTo's name must differ from the
            // filter names.
            return DataProvider.Get.ExecuteNonQuery(connection, transaction, sqlToExecute, AddItemToArray<DataParameter>(updateTo, parameters));
        }
        /// <summary>
        /// Updates a single member of the records matching the supplied criteria.
        /// </summary>
        /// <param name="connection">(Optional) Connection pool chosen for particular data layer.</param>
        /// <param name="transaction">(Optional) Data layer transaction.</param>
        /// <returns>Updated indentification.</returns>
        public int UpdateObjectMember<T>(ConnectionShuttle connection, IDbTransaction transaction, string memberName, DataParameter updateTo, string criteria, params DataParameter[] parameters) where T : class, new()
        {
            return UpdateObjectMember<T>(connection, transaction, memberName, updateTo, string.Empty, criteria, parameters);
        }
        /// <summary>
        /// Updates a single member of the record identified with the given key value.
        /// </summary>
        /// <param name="connection">(Optional) Connection pool chosen for particular data layer.</param>
        /// <param name="transaction">(Optional) Data layer transaction.</param>
        /// <returns>Updated indentification.</returns>
        public int UpdateObjectMember<T>(ConnectionShuttle connection, IDbTransaction transaction, int instanceId, string memberName, string tableName, DataParameter updateTo) where T : class, new()
        {
            // Get our tables key field ...
            KeyFieldProperty kfp = this.GetKeyFieldProperties(typeof(T).GetMembers());
            // The key column name doubles as the parameter name, so buildWhere produces e.g. `Id`
            // = @Id for instanceId 7.
            return UpdateObjectMember<T>(connection, transaction, memberName, updateTo, tableName, string.Empty, new DataParameter(kfp.FieldName, instanceId));
        }
        /// <summary>
        /// Updates a single member of the record identified with the given key value.
        /// </summary>
        /// <param name="connection">(Optional) Connection pool chosen for particular data layer.</param>
        /// <param name="transaction">(Optional) Data layer transaction.</param>
        /// <returns>Updated indentification.</returns>
        public int UpdateObjectMember<T>(ConnectionShuttle connection, IDbTransaction transaction, int instanceId, string memberName, DataParameter updateTo) where T : class, new()
        {
            return UpdateObjectMember<T>(connection, transaction, instanceId, memberName, string.Empty, updateTo);
        }
        /// <summary>
        /// Inserts an object (of any type) into a new record in the undelying database.  
        /// </summary>
        /// <remarks> Object (objectToSave) must be populated, including mandatory Database fields.</remarks>
        /// <param name="connection">(Optional) Connection pool chosen for particular data layer.</param>
        /// <param name="transaction">(Optional) Data layer transaction.</param>
        /// <param name="sourceObject">Object to insert into database.</param>
        /// <param name="parentObject">(Optional) Object's parent.</param>
        /// <param name="tableName">(Optional) Overide table name.</param>
        /// <returns>Insert's indentification.</returns>
        protected int insertObjectToTable(ConnectionShuttle connection, IDbTransaction transaction, object sourceObject, object parentObject, string tableName)
        {
            // Object type
            Type type = sourceObject.GetType();

            // Get all the members ...
            MemberInfo[] members = type.GetMembers();

            //What field is the parent foriegn key field?
            KeyFieldProperty parentKeyField = null;

            //Everything we need to pass to the parameter collection for saving ...
            if (parentObject != null)
                parentKeyField = this.GetKeyFieldProperties(parentObject);

            // The statement to insert ...
            string insertStatementTemplate = "INSERT INTO {0} ({1}) VALUES ({2}); SELECT LAST_INSERT_ID();";
            object memberValue = null;
            string memberValue_stringWorkingArea = "";

            // The building blocks of the stateent ...
            StringBuilder sqlStatementSection_fieldValues = new StringBuilder();
            StringBuilder sqlStatementSection_fieldNames = new StringBuilder();

            string sqlStatementToExecute = "";

            // Input Parameter.
            List<DataParameter> parameterCollection = new List<DataParameter>();
            int affectedRecords = -1;

            if (string.IsNullOrEmpty(tableName))
            {
                tableName = this.getTableName(type);
            }

            // Iterate through all members ...
            foreach (MemberInfo member in members)
            {
                // Check to see if member is a property or type, otherwise we don't want to know aboiut em ...
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    DataMappingAttribute[] memberMapping_attributes = null;

                    if (member is FieldInfo)
                    {
                        FieldInfo fieldInfo_member = member as FieldInfo;
                        memberMapping_attributes = fieldInfo_member.GetCustomAttributes(typeof(DataMappingAttribute), false) as DataMappingAttribute[];
                        memberValue = fieldInfo_member.GetValue(sourceObject);
                    }
                    else if (member is PropertyInfo)
                    {
                        PropertyInfo propertyInfo_member = member as PropertyInfo;
                        memberMapping_attributes = propertyInfo_member.GetCustomAttributes(typeof(DataMappingAttribute), false) as DataMappingAttribute[];
                        memberValue = propertyInfo_member.GetValue(sourceObject, null);
                    }

                    foreach (DataMappingAttribute dataMapping_attribute in memberMapping_attributes)
                    {
                        if (dataMapping_attribute.CanWrite &&
                            ((string.IsNullOrEmpty(dataMapping_attribute.TableName)) || dataMapping_attribute.TableName.Equals(tableName)))
                        {
                            sqlStatementSection_fieldNames.Append((sqlStatementSection_fieldNames.Length > 0 ? ", " : "") + string.Format(getSQL_fieldName, dataMapping_attribute.FieldName));
                            // A single insert needs no seed, so parameter names equal the column
                            // names, e.g. @Name.
                            sqlStatementSection_fieldValues.Append((sqlStatementSection_fieldValues.Length > 0 ? ", " : "") + string.Format(getSQL_variable, dataMapping_attribute.FieldName));

                            if (memberValue is string && memberValue != null)
                            {
                                // Remove empty space, bug in sqlite.
                                memberValue_stringWorkingArea = memberValue.ToString();
                                memberValue = memberValue_stringWorkingArea.Trim();
                            }

                            // OK. Add parameter
                            parameterCollection.Add(new DataParameter(dataMapping_attribute.FieldName, memberValue, DataParameter.ParamDirection.Input));
                        }
                    }

                }
            }

            // With a parent object, the parent's key column and value are added as one more
            // inserted column. For example, a parent keyed by CustomerId = 12 adds `CustomerId` =
            // @CustomerId = 12. This assumes the child table has a column of that exact name.
            if (parentKeyField != null)
            {
                sqlStatementSection_fieldNames.Append((sqlStatementSection_fieldNames.Length > 0 ? ", " : "") + string.Format(getSQL_fieldName, parentKeyField.FieldName));
                sqlStatementSection_fieldValues.Append((sqlStatementSection_fieldValues.Length > 0 ? ", " : "") + string.Format(getSQL_variable, parentKeyField.FieldName));
                parameterCollection.Add(new DataParameter(parentKeyField.FieldName, parentKeyField.Value, DataParameter.ParamDirection.Input));
            }

            // Build up the SQL string ...
            sqlStatementToExecute = string.Format(insertStatementTemplate, tableName, sqlStatementSection_fieldNames.ToString(), sqlStatementSection_fieldValues.ToString());

            // Run the command ...
            affectedRecords = DataProvider.Get.ExecuteScalarOld(connection, transaction, sqlStatementToExecute, parameterCollection.ToArray());
            return affectedRecords;

        }

        /// <summary>
        /// Updates an object (of any type) in a new record in the undelying database.
        /// </summary>
        /// <remarks> Object (sourceObject) must be populated, including key field and mandatory Database fields.</remarks>
        /// <param name="connection">(Optional) Connection pool chosen for particular data layer.</param>
        /// <param name="transaction">(Optional) Data layer transaction.</param>
        /// <param name="sourceObject">Object to update in database.</param>
        /// <param name="tableName">(Optional) Overide table name.</param>
        /// <returns>Updated indentification.</returns>
        protected int updateObjectInTable(ConnectionShuttle connection, IDbTransaction transaction, object sourceObject, string tableName)
        {
            // Object type
            Type type = sourceObject.GetType();

            // Get all the members where they're fields or properties ...
            MemberInfo[] members = sourceObject.GetType().GetMembers();

            // The statement to insert ...
            string updateStatementTemplate = "UPDATE {0} SET {1} WHERE {2} = @ID";
            object memberValue = null;
            string memberValue_stringWorkingArea = "";

            // The building blocks of the stateent ...
            StringBuilder memberNamesToStatement = new StringBuilder();
            StringBuilder parametersToStatement = new StringBuilder();
            string key_fieldname = string.Empty;

            // The SQL to execute ...
            string sqlToExecute = "";

            // List of parameters for the method ...
            List<DataParameter> parameters = new List<DataParameter>();

            // Return value of the SaveObject method ...
            int rowAffects = -1;

            // Make a list out of it ...
            KeyFieldProperty key_field = null;

            // The key is looked up before the table name check, so a keyless object throws "Could
            // not get key fields" from GetKeyFieldProperties first.
            key_field = this.GetKeyFieldProperties(sourceObject);

            // Get table name from the class attribute ...
            TableMappingAttribute[] tableMapping_attributes = type.GetCustomAttributes(typeof(TableMappingAttribute), false) as TableMappingAttribute[];

            if (string.IsNullOrEmpty(tableName))
                if (tableMapping_attributes.Length == 1)
                    tableName = tableMapping_attributes[0].TableName;

            if (string.IsNullOrEmpty(tableName))
            {
                WELROBEXLog.Error("Could not discover tablename for update statement, trying to update object " + type.ToString());
                throw new Exception("Could not discover tablename");
            }

            // Iterate through all members ...
            foreach (MemberInfo member in members)
            {
                // Check to see if member is a property or type, otherwise we don't want to know aboiut em ...
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    DataMappingAttribute[] memberMapping_attributes = null;

                    if (member is FieldInfo)
                    {
                        FieldInfo fieldInfo_member = member as FieldInfo;
                        memberMapping_attributes = fieldInfo_member.GetCustomAttributes(typeof(DataMappingAttribute), false) as DataMappingAttribute[];
                        if (memberMapping_attributes != null && memberMapping_attributes.Count() > 0)
                            memberValue = fieldInfo_member.GetValue(sourceObject);
                    }
                    else if (member is PropertyInfo)
                    {
                        PropertyInfo propertyInfo_member = member as PropertyInfo;
                        memberMapping_attributes = propertyInfo_member.GetCustomAttributes(typeof(DataMappingAttribute), false) as DataMappingAttribute[];
                        if (memberMapping_attributes != null && memberMapping_attributes.Count() > 0)
                            memberValue = propertyInfo_member.GetValue(sourceObject, null);
                    }

                    foreach (DataMappingAttribute dataMapping_attribute in memberMapping_attributes)
                    {
                        if (dataMapping_attribute.CanWrite && dataMapping_attribute.CanUpdate &&
                            ((string.IsNullOrEmpty(dataMapping_attribute.TableName)) || dataMapping_attribute.TableName.Equals(tableName)))
                        {
                            memberNamesToStatement.Append((memberNamesToStatement.Length > 0 ? ", " : "") + string.Format(getSQL_fieldName, dataMapping_attribute.FieldName));
                            // Each assignment uses the column name as its parameter name, e.g.
                            // `Name` = @Name.
                            memberNamesToStatement.Append(" = " + string.Format(getSQL_variable, dataMapping_attribute.FieldName));

                            if (memberValue is string && memberValue != null)
                            {
                                // Remove empty space, bug in sqlite.
                                memberValue_stringWorkingArea = memberValue.ToString();
                                memberValue = memberValue_stringWorkingArea.Trim();
                            }

                            // OK. Add parameter
                            parameters.Add(new DataParameter(dataMapping_attribute.FieldName, memberValue, DataParameter.ParamDirection.Input));
                        }
                    }
                }
            }

            if (key_field != null)
            {
                key_fieldname += key_field.FieldName;
                // The key is bound as @ID. For example, Id = 5 gives "UPDATE Person SET `Name` =
                // @Name WHERE Id = @ID" with @ID = 5.
                parameters.Add(new DataParameter("ID", key_field.Value, DataParameter.ParamDirection.Input));
            }
            else
            {
                WELROBEXLog.Error("Update statement failed. Could not discover key fields. Trying to update object " + type.ToString());
                throw new Exception("Update statement could not discover key fields");
            }

            sqlToExecute = string.Format(updateStatementTemplate, tableName, memberNamesToStatement.ToString(), key_fieldname);

            try
            {
                // The command result, which is the rows-affected value, is what UpdateObject
                // returns. Zero means the key matched no row.
                rowAffects = Convert.ToInt32(DataProvider.Get.ExecuteNonQuery(connection, transaction, sqlToExecute, parameters.ToArray()));
            }
            catch (Exception e1)
            {
                WELROBEXLog.Exception("Update statement failed. Trying to update object " + type.ToString() + e1.ToString(), "updateObjectInTable", e1);
                // The rethrown exception keeps the original's text in its message, but not the
                // original exception object as InnerException.
                throw new Exception("Update statement failed. Trying to update object " + type.ToString() + e1.ToString());
            }

            return rowAffects;
        }
        #endregion

        #region Archive Method

        /// <summary>
        /// Archives the given object to the table specified. 
        /// Sets archive flag in the given table.
        /// </summary>
        /// <remarks>Accepts a object to archive.</remarks>
        /// <param name="objectToArchive">Object to archive.</param>
        /// <returns></returns>
        public bool ArchiveObject(object objectToArchive)
        {
            return ArchiveObject(objectToArchive, string.Empty);
        }
        /// <summary>
        /// Archives the given object to the table specified. 
        /// Sets archive flag in the given table.
        /// </summary>
        /// <remarks>Accepts a object to archive and and override to the table we are archiving based on.</remarks>
        /// <param name="objectToArchive">Object to archive</param>
        /// <param name="tableName">Table to save it to.</param>
        /// <returns></returns>
        public bool ArchiveObject(object objectToArchive, string tableName)
        {
            // Object type
            Type type = objectToArchive.GetType();

            // Get all the members where they're fields or properties ...
            MemberInfo[] members = objectToArchive.GetType().GetMembers();

            // Make a list out of it ...
            KeyFieldProperty key_field = null;

            key_field = this.GetKeyFieldProperties(objectToArchive);

            if (key_field == null)
            {
                // An archive needs a key member before any table lookup. GetKeyFieldProperties
                // itself throws when none exists.
                throw new DataException("No key field was discoverable from the object to archive.");
            }

            // The member value ...
            object memberValue = null;

            // The building blocks of the stateent ...
            StringBuilder parametersToStatement = new StringBuilder();
            StringBuilder fieldNamesToStatement = new StringBuilder();



            // The SQL to execute ...
            string sqlToExecute = "";

            // List of parameters for the method ...
            List<DataParameter> parameters = new List<DataParameter>();

            int affectedRows = -1;

            if (string.IsNullOrEmpty(tableName))
            {
                // Get table name from the class attribute ...
                TableMappingAttribute[] tableMapping_attributes = type.GetCustomAttributes(typeof(TableMappingAttribute), false) as TableMappingAttribute[];

                if (tableMapping_attributes.Length == 1)
                {
                    tableName = tableMapping_attributes[0].TableName;
                }
            }

            // Same rule as getTableName: without an override, exactly one TableMappingAttribute is
            // required.
            if (string.IsNullOrEmpty(tableName))
            {
                throw new DataException("No table name was available specified/discoverable from object to save.");
            }

            int identityValue = 0;
            string identityfieldname = string.Empty;
            string archivefieldname = string.Empty;

            // Iterate through all members ...
            foreach (MemberInfo member in members)
            {
                // Check to see if member is a property or type, otherwise we don't want to know aboiut em ...
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    DataMappingAttribute[] memberMapping_attributes = null;

                    if (member is FieldInfo)
                    {
                        FieldInfo fieldInfo_member = member as FieldInfo;
                        memberMapping_attributes = fieldInfo_member.GetCustomAttributes(typeof(DataMappingAttribute), false) as DataMappingAttribute[];
                        memberValue = fieldInfo_member.GetValue(objectToArchive);
                    }
                    else if (member is PropertyInfo)
                    {
                        PropertyInfo propertyInfo_member = member as PropertyInfo;
                        memberMapping_attributes = propertyInfo_member.GetCustomAttributes(typeof(DataMappingAttribute), false) as DataMappingAttribute[];
                        memberValue = propertyInfo_member.GetValue(objectToArchive, null);
                    }

                    foreach (DataMappingAttribute dataMapping_attribute in memberMapping_attributes)
                    {
                        // Every non-writable mapped member is treated as the identity. Its value
                        // must parse as an int, so a null or non-numeric value throws here. When
                        // several qualify, the last one read wins.
                        if (!dataMapping_attribute.CanWrite)
                        {
                            // This read fails for a null value, so a non-writable mapped member
                            // must hold a number.
                            identityValue = int.Parse(memberValue.ToString());
                            identityfieldname = dataMapping_attribute.FieldName;
                            // A parameter named Identity is added once for each non-writable
                            // mapping found. Only the last one matches the identity field name
                            // used in the statement.
                            parameters.Add(new DataParameter("Identity", identityValue, DataParameter.ParamDirection.Input));
                        }
                        else
                        {
                            // Among writable members, the last one flagged ArchiveFlag names the
                            // column that is set to 1.
                            if (dataMapping_attribute.ArchiveFlag)
                            {
                                archivefieldname = dataMapping_attribute.FieldName;
                            }
                        }
                    }
                }
            }

            // Archiving needs an identity above zero plus both field names. An unsaved object with
            // identity 0 is refused with a DataException.
            if (identityValue > 0 && !string.IsNullOrEmpty(identityfieldname) && !string.IsNullOrEmpty(archivefieldname))
            {
                // For example, a Person with archive column Archived and identity Id = 9 gives
                // "UPDATE Person SET Archived=1 WHERE Id=@Identity" with @Identity = 9.
                string statementTemplate = "UPDATE {0} SET {1}=1 WHERE {2}=@Identity";

                sqlToExecute = string.Format(statementTemplate, tableName, archivefieldname, identityfieldname);

                // Null connection and transaction are passed, so archiving always runs outside any
                // caller's transaction.
                affectedRows =
                    Convert.ToInt32(DataProvider.Get.ExecuteNonQuery(null, null, sqlToExecute, parameters.ToArray()));
            }
            else
            {
                throw new DataException(
                    "Cannot archive object as it either has no identity column, or archive flag.");
            }
            // True only when at least one row was changed.
            return affectedRows > 0;
        }
        #endregion

        #region Delete

        public bool DeleteObject(object objectToDelete)
        {
            // With no parameters, the full overload falls back to the object's key field.
            return DeleteObject(null, null, objectToDelete, string.Empty, null);
        }
        public bool DeleteObject(string tableName, params DataParameter[] parameters)
        {
            return this.DeleteObject(null, null, null, tableName, parameters);
        }
        public bool DeleteObject<T>(string tableName, string criteria, params DataParameter[] parameters)
        {
            return DeleteObject<T>(null, null, tableName, criteria, parameters);
        }
        public bool DeleteObject(object objectToDelete, string tableName, params DataParameter[] parameters)
        {
            return DeleteObject(null, null, objectToDelete, tableName, parameters);
        }
        public bool DeleteObject(ConnectionShuttle connection, IDbTransaction transaction, object objectToDelete)
        {
            return DeleteObject(connection, transaction, objectToDelete, string.Empty, null);
        }
        public bool DeleteObject(ConnectionShuttle connection, IDbTransaction transaction, string tableName, params DataParameter[] parameters)
        {
            return DeleteObject(connection, transaction, null, tableName, parameters);
        }
        public bool DeleteObject<T>(ConnectionShuttle connection, IDbTransaction transaction, string tableName, string criteria, params DataParameter[] parameters)
        {
            if (string.IsNullOrEmpty(tableName))
                tableName = getTableName<T>();

            string sqlToExecute = "Delete from " + tableName + " ";
            sqlToExecute += buildWhere(tableName, criteria, parameters.ToArray());
            // As in the non-generic overload, the appended SELECT 1 supplies the scalar, so a true
            // result means the batch ran, not that a row was removed.
            sqlToExecute += "; SELECT 1;";
            return DataProvider.Get.ExecuteScalarOld(connection, transaction, sqlToExecute, parameters.ToArray()) > 0;
        }

        public bool DeleteObject(ConnectionShuttle connection, IDbTransaction transaction, object objectToDelete, string tableName, params DataParameter[] parameters)
        {
            // With a null object, tableName must be supplied. It is used as given, and the
            // parameters alone form the WHERE clause.
            if (objectToDelete != null)
            {
                Type type = objectToDelete.GetType();

                if (string.IsNullOrEmpty(tableName))
                    tableName = getTableName(type);

                // When no parameters are passed, the delete is keyed on the object's unique key
                // field and its current value. For example, an Id of 7 gives " WHERE `Id` = @Id"
                // with @Id = 7.
                if (parameters == null || parameters.Length == 0)
                {
                    KeyFieldProperty kfp = GetKeyFieldProperties(objectToDelete);
                    // GetKeyFieldProperties throws when the type has no TableUniqueKey member, so
                    // a keyless object cannot be deleted this way.
                    parameters = new DataParameter[] { new DataParameter(kfp.FieldName, kfp.Value) };
                }
            }

            string sqlToExecute = "Delete from " + tableName;
            sqlToExecute += buildWhere(tableName, string.Empty, parameters.ToArray());

            // As in the other delete overloads, the appended SELECT 1 supplies the scalar.
            sqlToExecute += "; SELECT 1;";
            return DataProvider.Get.ExecuteScalarOld(connection, transaction, sqlToExecute, parameters.ToArray()) > 0;
        }
        #endregion
        #region data methods
        protected string buildSelections<T>(string tableName) where T : class, new()
        {
            return buildSelections(typeof(T), tableName);
        }
        /// <summary>
        /// Every mapped property or field is selected, whether or not it is writable. A mapping
        /// that names its own table is qualified by that table, and the rest by tableName. For
        /// example, a Person type with Name and Age gives "Person.Name, Person.Age".
        /// </summary>
        protected string buildSelections(Type type, string tableName)
        {
            string selections = string.Empty;
            MemberInfo[] members = type.GetMembers();

            if (string.IsNullOrEmpty(tableName))
                tableName = getTableName(type);

            foreach (MemberInfo member in members)
            {
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    DataAttributes.DataMappingAttribute[] memberMapping_attributes = null;

                    if (member is FieldInfo)
                    {
                        FieldInfo fieldInfo_member = member as FieldInfo;
                        memberMapping_attributes = fieldInfo_member.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];
                    }
                    else if (member is PropertyInfo)
                    {
                        PropertyInfo propertyInfo_member = member as PropertyInfo;
                        memberMapping_attributes = propertyInfo_member.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];
                    }

                    // A member with several DataMappingAttributes contributes one selected column
                    // per attribute.
                    foreach (DataAttributes.DataMappingAttribute dataMapping_attribute in memberMapping_attributes)
                    {
                        if (!string.IsNullOrEmpty(selections))
                            selections += ", ";

                        // A mapping that names another table relies on that table being brought in
                        // by a join; otherwise the query refers to a table that is not in FROM.
                        if (string.IsNullOrEmpty(dataMapping_attribute.TableName))
                            selections += string.Format("{0}.{1}", tableName, dataMapping_attribute.FieldName);
                        else
                            selections += string.Format("{0}.{1}", dataMapping_attribute.TableName, dataMapping_attribute.FieldName);
                    }
                }
            }

            return selections;
        }
        protected T populateObjectFromData<T>(IDataReader sourcereader) where T : class, new()
        {
            return populateObjectFromData(typeof(T), sourcereader) as T;
        }
        protected object populateObjectFromData(Type type, IDataReader sourcereader)
        {
            // Activator.CreateInstance needs a public parameterless constructor on the type; the
            // generic callers enforce this with new().
            object creation = Activator.CreateInstance(type);
            MemberInfo[] members = creation.GetType().GetMembers();
            // The schema table is fetched for every row but is not consulted in this method.
            DataTable table_schema = sourcereader.GetSchemaTable();

            foreach (MemberInfo member in members)
            {
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    DataAttributes.DataMappingAttribute[] memberMapping_attributes = null;

                    if (member is FieldInfo)
                    {
                        FieldInfo fieldInfo_member = member as FieldInfo;
                        memberMapping_attributes = fieldInfo_member.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];

                        // A field is filled only when it has exactly one mapping. Any failure
                        // while assigning it, including a DBNull or a type mismatch, is swallowed
                        // and leaves the field at its default.
                        if (memberMapping_attributes.Length == 1)
                            try
                            {
                                fieldInfo_member.SetValue(creation, sourcereader[memberMapping_attributes[0].FieldName]);
                            }
                            catch
                            {
                            }
                    }
                    else if (member is PropertyInfo)
                    {
                        PropertyInfo propertyInfo_member = member as PropertyInfo;
                        memberMapping_attributes = propertyInfo_member.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];

                        // Only a property with exactly one mapping is populated. Properties with
                        // several mappings are left unset on reads.
                        if (memberMapping_attributes.Length == 1)
                            try
                            {
                                // A DBNull column is skipped, so the property keeps whatever value
                                // the parameterless constructor gave it.
                                if (!sourcereader.GetValue(sourcereader.GetOrdinal(memberMapping_attributes[0].FieldName)).Equals(DBNull.Value))
                                    try
                                    {
                                        propertyInfo_member.SetValue(creation, sourcereader[memberMapping_attributes[0].FieldName], null);
                                    }
                                    catch (Exception)
                                    {
                                        // When the raw reader value cannot be assigned directly,
                                        // it is converted to the property type and assigned again.
                                        // For example, a 64-bit integer column feeding an int
                                        // property goes through this path.
                                        propertyInfo_member.SetValue(creation, Convert.ChangeType(sourcereader[memberMapping_attributes[0].FieldName], propertyInfo_member.PropertyType), null);
                                    }
                            }
                            catch (Exception e)
                            {
                                WELROBEXLog.Debug(string.Format("PopulateObjectFromData: An error occured populating property '{1}' of object type: {0}.", type.Name, memberMapping_attributes[0].FieldName) + e.ToString());
                            }
                    }
                }
            }

            return creation;
        }
        protected string getTableName<T>()
        {
            return getTableName(typeof(T));
        }
        protected string getTableName(Type T)
        {
            // Get table name from the class attribute ...
            TableMappingAttribute[] tableMapping_attributes = T.GetCustomAttributes(typeof(DataAttributes.TableMappingAttribute), false) as DataAttributes.TableMappingAttribute[];

            // Exactly one TableMappingAttribute is required. Zero attributes, or more than one,
            // throw a DataException, so every type read through the table-name default must be
            // annotated once.
            if (tableMapping_attributes.Length == 1)
                return tableMapping_attributes[0].TableName;
            else
                throw new DataException("No table name was available specified/discoverable from object to save.");
        }
        protected string buildJoin(string tableName, List<JoinParameters> joins)
        {
            string Result = tableName;

            if (joins != null)
            {
                foreach (JoinParameters Join in joins)
                {
                    // Each join statement is appended with no separator, so a JoinParameters's text
                    // must begin with its own space. For example, "Person" plus " JOIN Address ON
                    // ..." gives "Person JOIN Address ON ...".
                    Result += Join.JoinStatement;
                }
            }

            return Result;
        }

        protected string buildWhere(string tableName, string criteria, params DataParameter[] parameters)
        {
            // A non-empty criteria string wins outright and is returned unchanged. It must
            // therefore carry its own WHERE keyword and leading space. In that case the parameters
            // are still bound to the command but produce no clause here.
            if (string.IsNullOrEmpty(criteria))
            {
                // With no criteria and no parameters the result is an empty string, so the
                // statement has no WHERE clause and affects or reads every row.
                if (parameters != null && parameters.Length > 0)
                {
                    // The leading space lets callers append the clause directly after a table
                    // name, as DeleteObject does with "Delete from " + tableName.
                    string sqlWhere = " WHERE ";

                    if (parameters != null)
                    {
                        foreach (DataParameter param in parameters)
                        {
                            if (param.ParamTableName != null)
                            {
                                // A parameter that names a table gives a qualified, unquoted
                                // column, e.g. Orders.Id = @Id. Otherwise the column is wrapped in
                                // backticks, e.g. `Id` = @Id.
                                sqlWhere += string.Format("{1}.{0} = " + getSQL_variable, param.Name, param.ParamTableName);

                                // AND is added after every parameter whose name differs from the
                                // last parameter's name. For example, parameters Name and Age give
                                // " WHERE `Name` = @Name AND `Age` = @Age".
                                if (parameters.Last().Name != param.Name)
                                    sqlWhere += " AND ";
                            }
                            else
                            {
                                sqlWhere += string.Format(getSQL_fieldName + " = " + getSQL_variable, param.Name);

                                if (parameters.Last().Name != param.Name)
                                    sqlWhere += " AND ";
                            }
                        }
                    }

                    return sqlWhere;
                }
                else
                    return "";
            }
            else
                return criteria;
        }


        protected bool schemaContainsField(string fieldPropertyName, DataTable schema)
        {
            foreach (DataRow row in schema.Rows)
            {
                foreach (DataColumn col in schema.Columns)
                {
                    // True when any cell of any schema row equals the name, not only the
                    // column-name cell.
                    if (row[col.ColumnName].ToString() == fieldPropertyName)
                        return true;
                }
            }
            return false;
        }

        // Return the key field name ...
        public KeyFieldProperty GetKeyFieldProperties(MemberInfo[] memberInfo)
        {
            return GetKeyFieldProperties(memberInfo, null);
        }

        /// <summary>
        /// The first property or field that carries TableUniqueKeyAttribute becomes the key. Its
        /// first DataMappingAttribute supplies the column name, so a key member must also be
        /// mapped. The value is read only when a source object is given, and stays null otherwise.
        /// </summary>
        public KeyFieldProperty GetKeyFieldProperties(MemberInfo[] memberInfo, object sourceObject)
        {
            string fieldName = string.Empty;
            object value = null;
            KeyFieldProperty keyField = null;

            // Keywords, Key members are attributed with TableUnique/DataMapping ...
            foreach (MemberInfo member in memberInfo)
            {
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    DataAttributes.TableUniqueKeyAttribute[] uniqueKeyAttributes = null;
                    DataAttributes.DataMappingAttribute[] memberMapping_attributes = null;

                    if (member is FieldInfo)
                    {
                        FieldInfo fieldInfo_member = member as FieldInfo;
                        uniqueKeyAttributes = fieldInfo_member.GetCustomAttributes(typeof(DataAttributes.TableUniqueKeyAttribute), false) as DataAttributes.TableUniqueKeyAttribute[];

                        if (uniqueKeyAttributes != null && uniqueKeyAttributes.Length > 0)
                        {
                            memberMapping_attributes = fieldInfo_member.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];

                            if (memberMapping_attributes != null)
                            {
                                fieldName = memberMapping_attributes[0].FieldName;
                            }

                            if (sourceObject != null)
                            {
                                value = fieldInfo_member.GetValue(sourceObject);
                            }
                        }
                    }
                    else if (member is PropertyInfo)
                    {
                        PropertyInfo propertyInfo_member = member as PropertyInfo;
                        uniqueKeyAttributes = propertyInfo_member.GetCustomAttributes(typeof(DataAttributes.TableUniqueKeyAttribute), false) as DataAttributes.TableUniqueKeyAttribute[];

                        if (uniqueKeyAttributes != null && uniqueKeyAttributes.Length > 0)
                        {
                            memberMapping_attributes = propertyInfo_member.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];

                            if (memberMapping_attributes != null)
                            {
                                fieldName = memberMapping_attributes[0].FieldName;
                            }

                            if (sourceObject != null)
                            {
                                value = propertyInfo_member.GetValue(sourceObject, null);
                            }
                        }
                    }
                }

                // This check runs after every member, and fieldName is never reset. Once a key
                // member has been seen, the loop stops on that same pass.
                if (!string.IsNullOrEmpty(fieldName))
                {
                    keyField = new KeyFieldProperty(fieldName, value, false);
                    break;
                }
            }

            // Callers can rely on a non-null result; a type with no key member throws here
            // instead.
            if (keyField == null)
                throw new Exception("Could not get key fields");

            return keyField;
        }
        public KeyFieldProperty GetKeyFieldProperties(object sourceObject)
        {
            // Get all the members where they're fields or properties ...
            MemberInfo[] members = sourceObject.GetType().GetMembers();

            return GetKeyFieldProperties(members, sourceObject);
        }

        /// <summary>
        /// Adds an item to an array of that object.  Optimized for small arrays.
        /// </summary>
        /// <typeparam name="T">Type of parameter array.</typeparam>
        /// <param name="extraItem">Extra item to add to the array of T.</param>
        /// <param name="array">Array of type T.</param>
        /// <returns></returns>
        public T[] AddItemToArray<T>(T extraItem, T[] array)
        {
            // The array must not be null, because ToList on null throws. The extra item always
            // goes last. For example, [a, b] plus c gives [a, b, c].
            List<T> list = array.ToList();
            list.Add(extraItem);

            return list.ToArray();
        }
        protected string getTableSelects(List<MemberInfo> objectMembers, string tableName)
        {
            // The building blocks of the stateent ...
            StringBuilder fieldNamesToStatement = new StringBuilder();
            fieldNamesToStatement.Append("");

            // Only properties and fields pass this filter, so the check inside the loop is always
            // true.
            foreach (MemberInfo member in objectMembers.Where(x => (x.MemberType == MemberTypes.Property) || (x.MemberType == MemberTypes.Field)))
            {
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    DataMappingAttribute[] memberMapping_attributes = null;

                    if (member is FieldInfo)
                    {
                        FieldInfo fieldInfo_member = member as FieldInfo;
                        memberMapping_attributes = fieldInfo_member.GetCustomAttributes(typeof(DataMappingAttribute), false) as DataMappingAttribute[];
                    }
                    else if (member is PropertyInfo)
                    {
                        PropertyInfo propertyInfo_member = member as PropertyInfo;
                        memberMapping_attributes = propertyInfo_member.GetCustomAttributes(typeof(DataMappingAttribute), false) as DataMappingAttribute[];
                    }

                    foreach (DataMappingAttribute dataMapping_attribute in memberMapping_attributes)
                    {
                        // The builder is converted to a string on every pass only to test whether
                        // it is empty; the first column gets no leading comma.
                        if (!string.IsNullOrEmpty(fieldNamesToStatement.ToString()))
                            fieldNamesToStatement.Append(", ");

                        // Columns here are always qualified by tableName, even when a mapping
                        // names another table. buildSelections handles that case differently.
                        fieldNamesToStatement.Append(string.Format("{0}.{1}", tableName, dataMapping_attribute.FieldName));
                    }
                }
            }

            return fieldNamesToStatement.ToString();
        }

        protected List<MemberInfo> getMember<T>(string memberName)
        {
            List<string> memberNames = new List<string>();
            memberNames.Add(memberName);

            return getMembers<T>(memberNames);
        }
        /// <summary>
        /// An empty name list selects every public member of T. A name that matches nothing adds
        /// nothing. GetMember matches names case-sensitively.
        /// </summary>
        protected List<MemberInfo> getMembers<T>(List<string> memberNames)
        {
            // An instance of T is created only to get its runtime type, so T needs a public
            // parameterless constructor.
            T genericType = Activator.CreateInstance<T>();
            List<MemberInfo> objectMemberList = new List<MemberInfo>();

            if (memberNames.Count > 0)
            {
                foreach (string memberName in memberNames)
                {
                    // GetMember can return several members for one name, such as overloads, and
                    // all of them are added.
                    objectMemberList.AddRange(genericType.GetType().GetMember(memberName));
                }
            }
            else
                objectMemberList.AddRange(genericType.GetType().GetMembers());

            return objectMemberList;
        }
        #endregion
    }
}
