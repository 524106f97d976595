namespace welrobex.Common.Data
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Data;
    using System.Reflection;
    using Microsoft.Win32;
    #region Data Explanations
    /* 
     * The goal of these data layer functions is to stay as far away from the DB from business logic as possible.
     * This is done by using C# class objects that match table name and field names.
     * 
     */
    #endregion
    public abstract class MainDataLayer : IMainDataLayer
    {
        public abstract string StandardSelectSQL { get; }
        public abstract string StandardTopSQL { get; }
        public abstract string StandardDeleteTopSQL { get; }
        protected abstract string StandardIdentitySQL { get; }
        public abstract string StandardPagingSQL { get; }
        public abstract string SQLFieldName { get; }
        public abstract string SQLVariable { get; }
        /// <summary>
        /// Column position in a SQL Server reader schema row that holds the column's type name.
        /// Compared against "char" and "nchar" when populating properties.
        /// </summary>
        private const int TSQLFieldTypeIndex = 24;

        /// <summary>
        /// Used to allow custom context to inform your business layer to get different data.
        /// </summary>
        internal object Context;

        /// <summary>
        /// Returns the IF NULL expression for the specific data layer type, parameters are the column name, and the value you want to get if it is null
        /// For example IfNull("Bat","Man") in SQL becomes "IFNULL(Bat, Man)"
        /// </summary>
        /// <param name="columnName">The name of the column</param>
        /// <param name="value">The value to retrieve if the expression evaluates a null value</param>
        public abstract string IfNull(string columnName, string value);
        /// <summary>
        /// Concatinates the strings specified- For example, ConCat("A","B","C") produces "ABC" (in an MSSQL context)
        /// </summary>
        /// <param name="ConCatUs">Strings</param>
        public abstract string ConCat(params string[] ConCatUs);

        /// <summary>
        /// Returns the context SQL to output to the database engine based on the object passed in.
        /// </summary>
        public abstract string ContextSQL(object param);

        /// <summary>
        /// Returns the context SQL clear to output to the database engine based on the object passed in.
        /// </summary>
        public abstract string ContextSQLClear(object param);

        /// <summary>
        /// Returns standard SQL syntax for a COUNT Statement
        /// </summary>
        public string StandardCountSQL { get { return "SELECT count({1}) FROM {0} {2};"; } }

        /// <summary>
        /// Returns standard SQL syntax for a distinct select statement
        /// </summary>
        public string StandardDistinctSQL { get { return "SELECT DISTINCT {1} FROM {0} {2};"; } }

        public int PoolSize { get { return Pool.PoolSize; } }
        public int PoolUsingSize { get { return Pool.PoolUsingSize; } }
        public int PoolFreeSize { get { return Pool.PoolFreeSize; } }
        /// <summary>
        /// The pool is healthy when every retained connection is counted either as in use or as
        /// free. For example, a size of 10 with 4 used and 6 free is healthy.
        /// </summary>
        public bool PoolIsHealthy { get { return Pool.PoolSize == (Pool.PoolFreeSize + Pool.PoolUsingSize); } }
        public string PoolStatus
        {
            get
            {
                // Counts are padded to three digits, for example "Retaining 010 Connections,
                // Used:004, Free:006.", and " Issue!" is added when the counts do not add up.
                if (!PoolIsHealthy) return string.Format("Retaining {0} Connections, Used:{1}, Free:{2}. Issue!", PoolSize.ToString("000"), PoolUsingSize.ToString("000"), PoolFreeSize.ToString("000"));
                return string.Format("Retaining {0} Connections, Used:{1}, Free:{2}.", PoolSize.ToString("000"), PoolUsingSize.ToString("000"), PoolFreeSize.ToString("000"));
            }
        }
        public string[] PoolReadOut
        {
            get { return Pool.ReadOut(); }
        }

        /// <summary>
        /// Connection pool data.
        /// </summary>
        private ConnectionPool Pool { get; set; }

        /// <summary>
        /// Type of database connection- TSql (Microsoft), MySql (Oracle)
        /// </summary>
        protected DataBaseType DatabaseType { get; set; }

        /// <summary>
        /// A null connectionDetails is passed straight through to the pool.
        /// </summary>
        public MainDataLayer(IConnectionDetails connectionDetails = null)
        {
            Pool = new ConnectionPool(connectionDetails);
        }

        /// <summary>
        /// Gets a connection shuttle from the pool
        /// </summary>
        /// <param name="reference">Reference to be supplied to the connection shuttle</param>
        /// <returns>Connection shuttle</returns>
        public ConnectionShuttle GetConnection(string reference)
        {
            // Returns null instead of throwing when the pool has no free connection within its
            // wait. Callers must handle a null shuttle.
            try
            {
                return Pool.GetConnection(reference);
            }
            catch (FreeConnectionPoolEmptyException x)
            {
                WELROBEXLogging.WELROBEXLog.Exception("Connection pool was full, conection request timed out.", "Get Conection", x);
                return null;
            }
        }

        #region Base Functionality

        protected List<object> GetObjects(Type type, ConnectionShuttle connection, string tables, string selections, string where, object filterParam, params DataParameter[] parameters)
        {
            return GetObjectListFromSQL(type, connection, string.Format(StandardSelectSQL, tables, selections, where), filterParam, parameters);
        }

        #region GetObjectList

        /// <summary>
        /// 'As Is' Query
        /// </summary>
        /// <typeparam name="T">Restruct target type to the original, run query, and return back up</typeparam>
        /// <param name="query">The actual SQL Query</param>
        /// <param name="parameters">Any parameters to be replaced if the query has parameterized values</param>
        public List<T> GetUsingRawQuery<T>(string query, params DataParameter[] parameters)
        {
            // Opens a new connection for each attempt and ignores the Context. It retries up to
            // connectionAttempts times, then rethrows.
            List<T> workingResults = new List<T>();
            int retryCount = 1;
            while (true)
            {
                using (ConnectionShuttle cs = DataLayer.GetDataLayer.GetConnection("BDL:GetUsingRawQuery"))
                    try
                    {
                        using (IDataReader reader = DataProvider.Get.GetReader(cs, query, parameters))
                        {
                            while (reader.Read())
                            {
                                T dbObject = (T)PopulateObjectFromData(typeof(T), reader, typeof(T).FullName);
                                if (dbObject != null)
                                    workingResults.Add(dbObject);
                            }
                            reader.Close();
                        }
                        break;
                    }
                    catch (Exception e)
                    {
                        WELROBEXLogging.WELROBEXLog.Exception("Execution failed", MethodBase.GetCurrentMethod().Name, e);
                        if (retryCount >= DataProvider.Get.connectionAttempts) throw;
                        retryCount++;
                        workingResults.Clear();
                    }
            }
            return workingResults;
        }

        public void ExecuteRawQuery(string query, params DataParameter[] parameters)
        {
            // Runs with no connection or transaction given, and with no context SQL; the scalar
            // result is discarded.
            DataProvider.Get.ExecuteScalar(null, null, query, parameters);
        }

        /// <summary>
        /// Gets a list of objects using the specified SQL query.
        /// </summary>
        /// <param name="type">Object type of the class</param>
        /// <param name="connection">SQL connection</param>
        /// <param name="SQLQuery">SQL query as string</param>
        /// <param name="filterParam">Context object (For Security/Cleanliness reasons)</param>
        /// <param name="parameters">Value parameters</param>
        /// <returns>List of objects of the given type</returns>
        protected List<object> GetObjectListFromSQL(Type type, ConnectionShuttle connection, string SQLQuery, object filterParam, params DataParameter[] parameters)
        {
            List<object> workingResults = new List<object>();
            int retryCount = 1;
            bool isMyConnection = false;
            if (connection == null)
            {
                connection = DataLayer.GetDataLayer.GetConnection("BDL:GetObjectListFromSQL");
                isMyConnection = true;
            }
            try
            {
                // When a Context is set, it is bound as @dataLayerContext. If the caller gave no
                // filterParam, the Context is used in its place, so ContextSQL is built from the
                // Context.
                if (Context != null)
                {
                    if (filterParam == null)
                    {
                        var parametersList = parameters.ToList();
                        parametersList.Add(new DataParameter("dataLayerContext", Context, DataParameter.ParamDirection.Input));
                        parameters = parametersList.ToArray();
                        filterParam = Context;
                    }
                    else
                    {
                        var parametersList = parameters.ToList();
                        parametersList.Add(new DataParameter("dataLayerContext", filterParam, DataParameter.ParamDirection.Input));
                        parameters = parametersList.ToArray();
                    }
                }

                // Retries only on connections opened here; a caller's connection is rethrown at
                // once. Each retry disposes the failed connection and takes a fresh one from the
                // pool, up to connectionAttempts tries.
                while (true)
                {
                    try
                    {
                        // The ContextSQL prefix and ContextSQLClear suffix wrap the query, so the
                        // context is set and cleared within the same command.
                        using (var reader = DataProvider.Get.GetReader(connection, ContextSQL(filterParam) + SQLQuery + ContextSQLClear(filterParam), parameters))
                        {
                            while (reader.Read())
                            {
                                var dbObject = PopulateObjectFromData(type, reader, type.FullName);
                                if (dbObject != null)
                                    workingResults.Add(dbObject);
                            }
                            reader.Close();
                        }
                        break;
                    }
                    catch (Exception e)
                    {
                        WELROBEXLogging.WELROBEXLog.Exception("Execution failed", MethodBase.GetCurrentMethod().Name, e);
                        if (!isMyConnection || retryCount >= DataProvider.Get.connectionAttempts) throw;
                        retryCount++;
                        workingResults.Clear();
                        connection?.Dispose();
                        connection = DataLayer.GetDataLayer.GetConnection("BDP:GetObjectListFromSQL" + retryCount);
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Only a connection opened by this method is disposed; a connection supplied by
                // the caller stays open for the caller.
                if (isMyConnection)
                    connection?.Dispose();
            }
            return workingResults;
        }

        public List<T> GetObjectListFromSQL<T>(
            ConnectionShuttle connection = null,
            string SQLQuery = null,
            object filterParam = null,
            params DataParameter[] parameters)
            where T : class, new()
        {
            return GetObjectListFromSQL(typeof(T), connection, SQLQuery, filterParam, parameters).Cast<T>().ToList();
        }

        /// <summary>
        /// Gets a list of objects, matching the specified parameters.
        /// </summary>
        /// <typeparam name="T">Object type of the class</typeparam>
        /// <param name="connection">SQL connection</param>
        /// <param name="tables">Table(s) for SQL query (Supports SQL joining)</param>
        /// <param name="selections">Fields selected, using the form of "IdentityColumnName, OtherImportantColumn, ImTooLazyToListTheseOther_Columns"</param>
        /// <param name="where">Rules where OR/AND are expected. Parameters in the where clause must follow @ format, e.g. "Id = @Id AND where_parameter = @where_parameter"</param>
        /// <param name="filterParam">Context object (for security reasons)</param>
        /// <param name="parameters">Values for parameters specified in the where. Additional values can also be added for legacy queries.</param>
        /// <returns>List of objects of T</returns>
        protected List<T> getObjects<T>(
            ConnectionShuttle connection,
            string tables,
            string selections,
            string where,
            object filterParam,
            params DataParameter[] parameters)
            where T : class, new()
        {
            return GetObjectListFromSQL<T>(connection, string.Format(StandardSelectSQL, tables, selections, where), filterParam, parameters);
        }

        protected List<object> getObjects(
            Type type,
            ConnectionShuttle connection,
            string tables,
            string selections,
            string where,
            object filterParam,            
            params DataParameter[] parameters)
        {
            return GetObjectListFromSQL(type, connection, string.Format(StandardSelectSQL, tables, selections, where), filterParam, parameters);
        }

        /// <summary>
        /// Gets a list of objects matching the specified parameters, with a SQL query criteria string.
        /// </summary>
        /// <typeparam name="T">Object type of the class</typeparam>
        /// <param name="connection">SQL connection</param>
        /// <param name="tableName">Table for SQL query if no join is specified.</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <param name="filterParam">Context object (for security reasons)</param>
        /// <param name="joins">Additional tables to join, in List JoinParameter format. If the list contains values, ignores tableName parameter.</param>
        /// <returns>List of objects of T</returns>
        public List<T> GetObjectListJoin<T>(ConnectionShuttle connection = null, string tableName = null, string criteria = null, List<JoinParameters> joins = null, object filterParam = null, params DataParameter[] parameters)
            where T : class, new()
        {
            // An empty tableName falls back to the type's table mapping attribute, which throws
            // when the type has no single mapping.
            if (string.IsNullOrEmpty(tableName))
                tableName = GetTableName<T>();

            return getObjects<T>(connection, BuildJoin(tableName, joins), BuildSelections<T>(tableName), BuildWhere(tableName, criteria, parameters), filterParam, parameters);
        }

        /// <summary>
        /// Gets a list of objects matching the specified parameters, with a SQL query criteria string.
        /// </summary>
        /// <param name="type">Type of object to determine retrieved objects type</param>
        /// <param name="connection">SQL connection</param>
        /// <param name="tableName">Table for SQL query if no join is specified.</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <param name="filterParam">Context object (for security reasons)</param>
        /// <param name="joins">Additional tables to join, in List JoinParameter format. If the list contains values, ignores tableName parameter.</param>
        /// <returns>List of objects of T</returns>
        public List<object> GetObjectListJoin(Type type, List<JoinParameters> joins, ConnectionShuttle connection = null, string tableName = null, string criteria = null, object filterParam = null, params DataParameter[] parameters)
        {
            if (string.IsNullOrEmpty(tableName))
                tableName = GetTableName(type);

            return GetObjects(type, connection, BuildJoin(tableName, joins), BuildSelections(type, tableName), BuildWhere(tableName, criteria, parameters), filterParam, parameters);
        }

        /// <summary>
        /// Gets a list of objects, matching the specified parameters, with a SQL query criteria string.
        /// </summary>
        /// <typeparam name="T">Object type of the class</typeparam>
        /// <param name="connection">SQL connection</param>
        /// <param name="tableName">Table to read from (If blank, uses attribute to determine tablename)</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string.</param>
        /// <param name="filterParam">Context object (for security reasons)</param>
        /// <param name="parameters">Global parameters (struct param array) to populate the where clause (If criteria not set). Order of entry is also order of AND statement population.</param>
        /// <returns>List of objects of T</returns>
        public List<T> GetObjectList<T>(
            ConnectionShuttle connection = null,
            string tableName = null,
            string criteria = null,
            object filterParam = null,
            params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectListJoin<T>(connection, tableName, criteria, null, filterParam, parameters);
        }

        /// <summary>
        /// Gets a list of objects, matching the specified parameters, with a SQL query criteria string.
        /// </summary>
        /// <param name="type">Type of object to determine retrieved objects type</param>
        /// <param name="connection">SQL connection</param>
        /// <param name="tableName">Table to read from (If blank, uses attribute to determine tablename)</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string.</param>
        /// <param name="parameters">Global parameters (struct param array) to populate the where clause (If criteria not set). Order of entry is also order of AND statement population.</param>
        /// <returns>List of objects of T</returns>
        public List<object> GetObjectList(
            Type type,
            ConnectionShuttle connection = null,
            string tableName = null,
            string criteria = null,
            params DataParameter[] parameters)
        {
            return GetObjectListJoin(type, null, connection, tableName, criteria, null, parameters);
        }
        #endregion

        #region GetPagingObjectList

        /// <summary>
        /// Gets a list of objects using the specified SQL query.
        /// </summary>
        /// <typeparam name="T">Object type of the class</typeparam>
        /// <param name="connection">SQL connection</param>
        /// <returns>List of objects of T</returns>
        protected List<T> getObjects<T>(
            ConnectionShuttle connection,
            string tables,
            string selections,
            string where,
            string orderby,
            string recCount,
            string offset,
            object filterParam,
            params DataParameter[] parameters) where T : class, new()
        {
            return GetObjectListFromSQL<T>(connection,
                string.Format(StandardPagingSQL, tables, selections, where, orderby, recCount, offset) + ";",
                filterParam,
                parameters);
        }
        /// <summary>
        /// Gets a paginated list of objects matching the specified parameters, with a SQL query criteria string.
        /// </summary>
        /// <typeparam name="T">Object type of the class</typeparam>
        /// <param name="connection">SQL connection</param>
        /// <param name="orderby">T-SQL Order By statement. Ex: "Column DESC"</param>
        /// <param name="reccount">Amount of records to retrieve form database</param>
        /// <param name="offset">Amount of records to skip when retrieving the recordset. PageSize*PageIndex.</param>
        /// <param name="tableName">Table for SQL query if no join is specified.</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <param name="joins">Additional tables to join, in List JoinParameter format. If the list contains values, ignores tableName parameter.</param>
        /// <returns>List of objects of T</returns>
        public List<T> GetPagingObjectListJoin<T>(
            string orderby,
            string reccount,
            string offset,
            ConnectionShuttle connection = null,
            string tableName = null,
            string criteria = null,
            List<JoinParameters> joins = null,
            object filterParam = null,
            params DataParameter[] parameters) where T : class, new()
        {

            if (string.IsNullOrEmpty(tableName))
                tableName = GetTableName<T>();

            // StandardPagingSQL takes the tables as {0}, the selections as {1}, the where clause
            // as {2}, the order by as {3}, the record count as {4} and the offset as {5}. The
            // count and offset are inserted as strings.
            return getObjects<T>(connection, BuildJoin(tableName, joins), BuildSelections<T>(tableName), BuildWhere(tableName, criteria, parameters), orderby, reccount, offset, filterParam, parameters);
        }

        /// <summary>
        /// Gets a paginated list of objects matching the specified parameters, with a SQL query criteria string.
        /// </summary>
        /// <typeparam name="T">Object type of the class</typeparam>
        /// <param name="connection">SQL connection</param>
        /// <param name="orderby">T-SQL Order By statement. Ex: "Column DESC"</param>
        /// <param name="reccount">Amount of records to retrieve form database</param>
        /// <param name="offset">Amount of records to skip when retrieving the recordset. PageSize*PageIndex.</param>
        /// <param name="tableName">Table for SQL query</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <returns>List of objects of T</returns>
        public List<T> GetPagingObjectList<T>(
            string orderby,
            string reccount,
            string offset,
            ConnectionShuttle connection = null,
            string tableName = null,
            string criteria = null,
            object filterParam = null,
            params DataParameter[] parameters) where T : class, new()
        {
            return GetPagingObjectListJoin<T>(orderby, reccount, offset, connection, tableName, criteria, null, filterParam, parameters);
        }
        #endregion

        #region GetObjectListPartial

        /// <summary>
        /// Gets a partial list of objects, using the actual C# object member names passed by in the struct param list.
        /// </summary>
        /// <typeparam name="T">Object type of the class</typeparam>
        /// <param name="connection">SQL connection</param>
        /// <param name="memberNames">List of object member names as string, e.g: new List&lt;string&gt;{ "UserId", "UserName", "Bat Man" }</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <returns>List of objects of T</returns>
        public List<T> GetObjectListPartial<T>(
            List<string> memberNames,
            ConnectionShuttle connection = null,
            string criteria = null,
            object filterParam = null,
            params DataParameter[] parameters)
            where T : class, new()
        {
            // The partial select always reads from the type's mapped table, with no joins. Only
            // the named members are selected, and an empty list selects every mapped member.
            string thisTableName = GetTableName<T>();

            return getObjects<T>(connection,
                                 GetFieldName(thisTableName),
                                 GetTableSelects(GetMembers<T>(memberNames), thisTableName),
                                 BuildWhere(thisTableName, criteria, parameters), filterParam, parameters);
        }

        /// <summary>
        /// Gets a partial list of objects, using the actual C# object member names passed by in the struct param list.
        /// </summary>
        /// <param name="type">Type of object to determine retrieved objects type</param>
        /// <param name="connection">SQL connection</param>
        /// <param name="memberNames">List of object member names as string, e.g: new List&lt;string&gt;{ "UserId", "UserName", "Bat Man" }</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <returns>List of objects of T</returns>
        public List<object> GetObjectListPartial(
            Type type,
            List<string> memberNames,
            ConnectionShuttle connection = null,
            string criteria = null,
            object filterParam = null,
            params DataParameter[] parameters)
        {
            string thisTableName = GetTableName(type);

            return getObjects(type,
                                 connection,
                                 GetFieldName(thisTableName),
                                 GetTableSelects(GetMembers(type, memberNames), thisTableName),
                                 BuildWhere(thisTableName, criteria, parameters), filterParam, parameters);
        }

        #endregion

        #region GetObject functions

        /// <summary>
        /// Gets single record object from table
        /// </summary>
        /// <typeparam name="T">DB Object</typeparam>
        /// <param name="connection">SQL connection</param>
        /// <param name="tableName">Name of table to search</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="instanceId">Id of record to retrieve</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <param name="filterParam">Context object (for security reasons)</param>
        public T GetObject<T>(
            int? instanceId = null,
            ConnectionShuttle connection = null,
            string tableName = null,
            string criteria = null,
            object filterParam = null,
            params DataParameter[] parameters) where T : class, new()
        {
            // When only an id is given, a single parameter is built from the first key field's
            // column name. Any parameters passed in take precedence over the id.
            if (instanceId != null && (parameters == null || parameters.Count() == 0))
            {
                var keyfieldName = GetKeyFieldProperties(typeof(T).GetMembers())[0];
                parameters = new DataParameter[] { 
                    new DataParameter(keyfieldName.FieldName, instanceId, DataParameter.ParamDirection.Input)
                };
            }

            if (string.IsNullOrEmpty(tableName))
                tableName = GetTableName<T>();

            return GetObjectJoin<T>(connection, tableName, null, criteria, filterParam, parameters);
        }

        /// <summary>
        /// Gets single record object from table
        /// </summary>
        /// <param name="type">Type of object to determine retrieved objects type</param>
        /// <param name="connection">SQL connection</param>
        /// <param name="tableName">Name of table to search</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="instanceId">Id of record to retrieve</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <param name="filterParam">Context object (for security reasons)</param>
        public object GetObject(
            Type type,
            int? instanceId = null,
            ConnectionShuttle connection = null,
            string tableName = null,
            string criteria = null,
            object filterParam = null,
            params DataParameter[] parameters)
        {
            if (instanceId != null && (parameters == null || parameters.Count() == 0))
            {
                KeyFieldProperty keyfieldName = GetKeyFieldProperties(type.GetMembers())[0];
                parameters = new DataParameter[] { 
                    new DataParameter(keyfieldName.FieldName, instanceId, DataParameter.ParamDirection.Input)
                };
            }

            if (string.IsNullOrEmpty(tableName))
                tableName = GetTableName(type);

            return GetObjectJoin(type, connection, tableName, null, criteria, filterParam, parameters);
        }

        /// <summary>
        /// Gets single record object from table, using specified join method.
        /// </summary>
        /// <typeparam name="T">Object type of the class</typeparam>
        /// <param name="connection">SQL connection</param>
        /// <param name="tableName">Table for SQL query if no join is specified.</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <param name="filterParam">Context object (for security reasons)</param>
        /// <param name="joins">Additional tables to join, in List JoinParameter format. If the list contains values, ignores tableName parameter.</param>
        public T GetObjectJoin<T>(
            ConnectionShuttle connection = null,
            string tableName = null,
            List<JoinParameters> joins = null,
            string criteria = null,
            object filterParam = null,
            params DataParameter[] parameters) where T : class, new()
        {
            if (string.IsNullOrEmpty(tableName))
                tableName = GetTableName<T>();

            try
            {
                // First() throws when no row matches, and that exception, like any other, is
                // turned into a null result.
                return getObjects<T>(connection, BuildJoin(tableName, joins), BuildSelections<T>(tableName), BuildWhere(tableName, criteria, parameters), filterParam, parameters).First();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets single record object from table, using specified join method.
        /// </summary>
        /// <param name="type">Type of object to determine retrieved objects type</param>
        /// <param name="connection">SQL connection</param>
        /// <param name="tableName">Table for SQL query if no join is specified.</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <param name="filterParam">Context object (for security reasons)</param>
        /// <param name="joins">Additional tables to join, in List JoinParameter format. If the list contains values, ignores tableName parameter.</param>
        public object GetObjectJoin(
            Type type,
            ConnectionShuttle connection = null,
            string tableName = null,
            List<JoinParameters> joins = null,
            string criteria = null,
            object filterParam = null,
            params DataParameter[] parameters)
        {
            if (string.IsNullOrEmpty(tableName))
                tableName = GetTableName(type);

            try
            {
                return getObjects(type, connection, BuildJoin(tableName, joins), BuildSelections(type, tableName), BuildWhere(tableName, criteria, parameters), filterParam, parameters).First();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets single property value (1st in resultset)
        /// </summary>
        /// <typeparam name="T">DB Object</typeparam>
        /// <param name="connection">SQL connection</param>
        /// <param name="tableName">Name of table to search</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="memberName">Name of the actual c# class member (attritute is used to discover the underlying column name)</param>
        /// <param name="instanceId">Identity of record to retrieve from</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <param name="filterParam">Context object (for security reasons)</param>
        /// <returns>Object</returns>
        public object GetObjectMember<T>(
            string memberName,
            int? instanceId = null,
            ConnectionShuttle connection = null,
            string tableName = null,
            string criteria = null,
            object filterParam = null,
            params DataParameter[] parameters)
            where T : class, new()
        {
            if (instanceId != null && (parameters == null || parameters.Count() == 0))
            {
                var keyfieldName = GetKeyFieldProperties(typeof(T).GetMembers())[0];
                parameters = new DataParameter[] { 
                    new DataParameter(keyfieldName.FieldName, instanceId, DataParameter.ParamDirection.Input)
                };
            }

            if (string.IsNullOrEmpty(tableName))
                tableName = GetTableName<T>();

            // The context SQL is placed inside the format string, so the ContextSQL and
            // ContextSQLClear text must not contain { or } characters.
            var sqlReturned = string.Format(ContextSQL(filterParam) + StandardSelectSQL + ContextSQLClear(filterParam), GetFieldName(tableName), GetTableSelects(GetMember<T>(memberName), tableName), BuildWhere(tableName, criteria, parameters));

            // The context parameter is added after the WHERE clause has been built, so it is bound
            // without becoming a filter.
            if (Context != null)
            {
                if (filterParam == null)
                {
                    var parametersList = parameters.ToList();
                    parametersList.Add(new DataParameter("dataLayerContext", Context, DataParameter.ParamDirection.Input));
                    parameters = parametersList.ToArray();
                    filterParam = Context;
                }
            }

            return DataProvider.Get.getValue(connection, null, sqlReturned, parameters);
        }

        /// <summary>
        /// Gets single property value (1st in resultset)
        /// </summary>
        /// <param name="type">Type of object to determine retrieved objects type</param>
        /// <param name="connection">SQL connection</param>
        /// <param name="tableName">Name of table to search</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="memberName">Name of the actual c# class member (attritute is used to discover the underlying column name)</param>
        /// <param name="instanceId">Identity of record to retrieve from</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <param name="filterParam">Context object (for security reasons)</param>
        /// <returns>Object</returns>
        public object GetObjectMember(string memberName,
            Type type = null,
            int? instanceId = null,
            ConnectionShuttle connection = null,
            string tableName = null,
            string criteria = null,
            object filterParam = null,
            params DataParameter[] parameters)
        {
            // With no type, the id cannot be mapped to a key column, so it is ignored. The member
            // name is then used directly as the column name.
            if (instanceId != null && (parameters == null || parameters.Count() == 0) && type != null)
            {
                var keyfieldName = GetKeyFieldProperties(type.GetMembers())[0];
                parameters = new DataParameter[] { 
                    new DataParameter(keyfieldName.FieldName, instanceId, DataParameter.ParamDirection.Input)
                };
            }

            if (string.IsNullOrEmpty(tableName))
                tableName = GetTableName(type);

            // Without a type, the select is table.member with both names quoted as given.
            var sqlReturned = string.Format(StandardSelectSQL, GetFieldName(tableName), type != null ? GetTableSelects(GetMember(type, memberName), tableName) : string.Format("{0}.{1}", GetFieldName(tableName), GetFieldName(memberName)), BuildWhere(tableName, criteria, parameters));

            if (Context != null)
            {
                if (filterParam == null)
                {
                    var parametersList = parameters.ToList();
                    parametersList.Add(new DataParameter("dataLayerContext", Context, DataParameter.ParamDirection.Input));
                    parameters = parametersList.ToArray();
                    filterParam = Context;
                }
            }

            return DataProvider.Get.getValue(connection, null, ContextSQL(filterParam) + sqlReturned + ContextSQLClear(filterParam), parameters);
        }

        /// <summary>
        /// Gets list of values by member name for this class & table
        /// </summary>
        /// <typeparam name="T">DB Object</typeparam>
        /// <param name="memberName">Name of the actual c# class member (attritute is used to discover the underlying column name)</param>
        /// <param name="instanceId">Identity of record to retrieve from</param>
        /// <param name="connection">SQL connection</param>
        /// <param name="tableName">Name of table to search</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <param name="filterParam">Context object (for security reasons)</param>
        /// <returns>Objects</returns>
        public List<object> GetObjectMemberList<T>(
            string memberName,
            int? instanceId = null,
            ConnectionShuttle connection = null,
            string tableName = null,
            string criteria = null,
            object filterParam = null,
            params DataParameter[] parameters)
        {
            // Reads the first column of every row into a list, retrying on connections opened here
            // as in GetObjectListFromSQL.
            if (instanceId != null && (parameters == null || parameters.Count() == 0))
            {
                var keyfieldName = GetKeyFieldProperties(typeof(T).GetMembers())[0];
                parameters = new DataParameter[] { 
                    new DataParameter(keyfieldName.FieldName, instanceId, DataParameter.ParamDirection.Input)
                };
            }

            int retryCount = 1;
            bool isMyConnection = false;
            if (connection == null)
            {
                connection = DataLayer.GetDataLayer.GetConnection("BDP:GetValue");
                isMyConnection = true;
            }
            List<object> result = new List<object>();
            try
            {
                if (string.IsNullOrEmpty(tableName))
                    tableName = GetTableName(typeof(T));

                // The SQL string is fixed here, before the Context is considered, so ContextSQL
                // uses the caller's filterParam and not the Context.
                var sqlReturned = string.Format(ContextSQL(filterParam) + StandardSelectSQL + ContextSQLClear(filterParam), GetFieldName(tableName), GetTableSelects(GetMember<T>(memberName), tableName), BuildWhere(tableName, criteria, parameters));


                if (Context != null)
                {
                    if (filterParam == null)
                    {
                        var parametersList = parameters.ToList();
                        parametersList.Add(new DataParameter("dataLayerContext", Context, DataParameter.ParamDirection.Input));
                        parameters = parametersList.ToArray();
                        filterParam = Context;
                    }
                }

                while (true)
                {
                    try
                    {
                        using (var reader = DataProvider.Get.GetReader(connection, sqlReturned, parameters))
                        {
                            while (reader.Read())
                            {
                                result.Add(reader.GetValue(0));
                            }
                        }
                        break;
                    }
                    catch (Exception e)
                    {
                        WELROBEXLogging.WELROBEXLog.Exception("Execution failed", MethodBase.GetCurrentMethod().Name, e);
                        if (!isMyConnection || retryCount >= DataProvider.Get.connectionAttempts) throw;
                        retryCount++;
                        result.Clear();
                        connection?.Dispose();
                        connection = DataLayer.GetDataLayer.GetConnection("BDP:GetValue" + retryCount);
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (isMyConnection)
                    connection?.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Gets list of values by member name for this class & table
        /// </summary>
        /// <param name="type">Type of object to determine retrieved objects type</param>
        /// <param name="memberName">Name of the actual c# class member (attritute is used to discover the underlying column name)</param>
        /// <param name="instanceId">Identity of record to retrieve from</param>
        /// <param name="connection">SQL connection</param>
        /// <param name="tableName">Name of table to search</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <param name="filterParam">Context object (for security reasons)</param>
        /// <returns>Objects</returns>
        public List<object> GetObjectMemberList(
            string memberName,
            Type type = null,
            int? instanceId = null,
            ConnectionShuttle connection = null,
            string tableName = null,
            string criteria = null,
            object filterParam = null,
            params DataParameter[] parameters)
        {
            if (instanceId != null && (parameters == null || parameters.Count() == 0) && type != null)
            {
                var keyfieldName = GetKeyFieldProperties(type.GetMembers())[0];
                parameters = new DataParameter[] { 
                    new DataParameter(keyfieldName.FieldName, instanceId, DataParameter.ParamDirection.Input)
                };
            }

            int retryCount = 1;
            bool isMyConnection = false;
            if (connection == null)
            {
                connection = DataLayer.GetDataLayer.GetConnection("BDP:GetValue");
                isMyConnection = true;
            }
            List<object> result = new List<object>();
            try
            {
                if (string.IsNullOrEmpty(tableName))
                    tableName = GetTableName(type);

                // The SQL string is fixed here, before the Context is considered, so ContextSQL
                // uses the caller's filterParam and not the Context.
                var sqlReturned = string.Format(ContextSQL(filterParam) + StandardSelectSQL + ContextSQLClear(filterParam), GetFieldName(tableName), type != null ? GetTableSelects(GetMember(type, memberName), tableName) : string.Format("{0}.{1}", GetFieldName(tableName), GetFieldName(memberName)), BuildWhere(tableName, criteria, parameters));

                if (Context != null)
                {
                    if (filterParam == null)
                    {
                        var parametersList = parameters.ToList();
                        parametersList.Add(new DataParameter("dataLayerContext", Context, DataParameter.ParamDirection.Input));
                        parameters = parametersList.ToArray();
                        filterParam = Context;
                    }
                }

                while (true)
                {
                    try
                    {
                        using (var reader = DataProvider.Get.GetReader(connection, sqlReturned, parameters))
                        {
                            while (reader.Read())
                            {
                                result.Add(reader.GetValue(0));
                            }
                        }
                        break;
                    }
                    catch (Exception e)
                    {
                        WELROBEXLogging.WELROBEXLog.Exception("Execution failed", MethodBase.GetCurrentMethod().Name, e);
                        if (!isMyConnection || retryCount >= DataProvider.Get.connectionAttempts) throw;
                        retryCount++;
                        result.Clear();
                        connection?.Dispose();
                        connection = DataLayer.GetDataLayer.GetConnection("BDP:GetValue" + retryCount);
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (isMyConnection)
                    connection?.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Gets number of items in a table
        /// </summary>
        /// <typeparam name="T">DB Object</typeparam>
        /// <param name="connection">SQL connection</param>
        /// <param name="tableName">Name of table to search</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <returns>Integer of record count</returns>
        public int GetCount<T>(
            string tableName = null,
            string criteria = null,
            ConnectionShuttle connection = null,
            params DataParameter[] parameters)
            where T : class, new()
        {
            return GetCountJoin<T>(tableName, null, criteria, connection, null, parameters);
        }

        /// <summary>
        /// Gets number of items in a table, using specified join method.
        /// </summary>
        /// <typeparam name="T">Object type of the class</typeparam>
        /// <param name="tableName">Table for SQL count if no join is specified.</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <param name="filterParam">Context object (for security reasons)</param>
        /// <param name="joins">Additional tables to join, in List JoinParameter format. If the list contains values, ignores tableName parameter.</param>
        /// <param name="connection">SQL connection</param>
        /// <returns>Integer of record count</returns>
        public int GetCountJoin<T>(string tableName, List<JoinParameters> joins, string criteria = null, ConnectionShuttle connection = null, object filterParam = null,
            params DataParameter[] parameters)
            where T : class, new()
        {
            // Counts with "*" over the joined tables. Any failure, including a failed conversion,
            // returns 0, so 0 can also mean that an error occurred.
            if (string.IsNullOrEmpty(tableName))
                tableName = GetTableName(typeof(T));

            // Formats StandardCountSQL as table {0}, "*" as {1} and the where clause as {2}.
            string sql = string.Format(StandardCountSQL, BuildJoin(tableName, joins), "*", BuildWhere(tableName, criteria, parameters));
            if (Context != null)
            {
                if (filterParam == null)
                {
                    var parametersList = parameters.ToList();
                    parametersList.Add(new DataParameter("dataLayerContext", Context, DataParameter.ParamDirection.Input));
                    parameters = parametersList.ToArray();
                    filterParam = Context;
                }
            }

            try
            {
                var result = Convert.ToInt32(DataProvider.Get.getValue(connection, null, ContextSQL(filterParam) + sql + ContextSQLClear(filterParam), parameters));
                return result;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets number of items in a table, using specified join method.
        /// </summary>
        /// <param name="type">Type of object to determine table name</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <param name="connection">SQL connection</param>
        /// <returns>Integer of record count</returns>
        public int GetCount(Type type,
            string criteria = null,
            ConnectionShuttle connection = null,
            params DataParameter[] parameters)
        {
            // This overload does not add the context SQL or the dataLayerContext parameter, and it
            // returns 0 on any failure.
            var tableName = GetTableName(type);
            string sql = string.Format(StandardCountSQL, GetFieldName(tableName), "*", BuildWhere(tableName, criteria, parameters));

            try
            {
                var result = Convert.ToInt32(DataProvider.Get.getValue(connection, null, sql, parameters));
                return result;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets a list of objects, matching the specified parameters, with a SQL query criteria string.
        /// </summary>
        /// <typeparam name="T">Object type of the class</typeparam>
        /// <param name="amountOfRows">Amount of rows to retrieve</param>
        /// <param name="connection">SQL connection</param>
        /// <param name="tableName">Name of table to search</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <returns>List of objects of T</returns>
        public List<T> GetTop<T>(
            int amountOfRows,
            string tableName,
            string criteria,
            ConnectionShuttle connection = null,
            params DataParameter[] parameters)
            where T : class, new()
        {
            // The positional call passes criteria in the joins slot, so the joins slot is null and
            // criteria follows it.
            return GetTopJoin<T>(amountOfRows, null, criteria, connection, tableName, null, parameters);
        }

        /// <summary>
        /// Gets a list of objects, using the first N rows of a SQL query. NOTE: Query must have indicated order.
        /// </summary>
        /// <typeparam name="T">Object type of the class</typeparam>
        /// <param name="amountOfRows">Amount of rows to retrieve</param>
        /// <param name="connection">SQL connection</param>
        /// <param name="tableName">Table for SQL count if no join is specified.</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <param name="filterParam">Context object (for security reasons)</param>
        /// <param name="joins">Additional tables to join, in List JoinParameter format. If the list contains values, ignores tableName parameter.</param>
        /// <returns>List of objects of T</returns>
        public List<T> GetTopJoin<T>(
            int amountOfRows,
            List<JoinParameters> joins = null,
            string criteria = null,
            ConnectionShuttle connection = null,
            string tableName = null,
            object filterParam = null,
            params DataParameter[] parameters)
            where T : class, new()
        {
            // StandardTopSQL takes the join source as {0}, the select list as {1}, the where
            // clause as {2} and the row count as {3}. Any ordering has to be supplied through
            // criteria.
            if (string.IsNullOrEmpty(tableName))
                tableName = GetTableName<T>();
            var sql = string.Format(StandardTopSQL, BuildJoin(tableName, joins), BuildSelections<T>(tableName), BuildWhere(tableName, criteria, parameters), amountOfRows.ToString()) + ";";
            return GetObjectListFromSQL<T>(connection, sql, filterParam, parameters);
        }

        /// <summary>
        /// Deletes the first N rows of a SQL query. NOTE: Query must have indicated order.
        /// </summary>
        /// <typeparam name="T">Object type of the class</typeparam>
        /// <param name="amountOfRows">Amount of rows to delete</param>
        /// <param name="connection">SQL connection</param>
        /// <param name="transaction">Database IDbTransaction</param>
        /// <param name="tableName">Name of table to delete from</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <returns>True or false depending on successful removal of TOP N rows from database</returns>
        public bool DeleteTop<T>(
            int amountOfRows,
            string tableName,
            string criteria,
            ConnectionShuttle connection = null,
            IDbTransaction transaction = null,
            params DataParameter[] parameters)
            where T : class, new()
        {
            return DeleteTopJoin<T>(amountOfRows, null, criteria, connection, transaction, tableName, null, parameters);
        }

        /// <summary>
        /// Deletes the first N rows of a SQL query. NOTE: Query must have indicated order.
        /// </summary>
        /// <typeparam name="T">Object type of the class</typeparam>
        /// <param name="amountOfRows">Amount of rows to delete</param>
        /// <param name="connection">SQL connection</param>
        /// <param name="transaction">Database IDbTransaction</param>
        /// <param name="tableName">Table for SQL count if no join is specified.</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="parameters">Global parameters in struct form to populate criteria. If no criteria is specified, parameters will be used as an AND in order of population.</param>
        /// <param name="filterParam">Context object (for security reasons)</param>
        /// <param name="joins">Additional tables to join, in List JoinParameter format. If the list contains values, ignores tableName parameter.</param>
        /// <returns>True or false depending on successful removal of TOP N rows from database</returns>
        public bool DeleteTopJoin<T>(
            int amountOfRows,
            List<JoinParameters> joins = null,
            string criteria = null,
            ConnectionShuttle connection = null,
            IDbTransaction transaction = null,
            string tableName = null,
            object filterParam = null,
            params DataParameter[] parameters)
            where T : class, new()
        {
            // Throws for SQLite before any SQL is built.
            GuardSQLiteUnsupportedMethod();

            if (string.IsNullOrEmpty(tableName))
                tableName = GetTableName<T>();
            var sql = string.Format(StandardDeleteTopSQL, BuildJoin(tableName, joins), BuildWhere(tableName, criteria, parameters), amountOfRows.ToString());
            // The "SELECT 1" suffix makes ExecuteScalar return 1 after the delete, so true means
            // the statement ran.
            sql = sql + "; SELECT 1;";

            if (Context != null)
            {
                if (filterParam == null)
                {
                    var parametersList = parameters.ToList();
                    parametersList.Add(new DataParameter("dataLayerContext", Context, DataParameter.ParamDirection.Input));
                    parameters = parametersList.ToArray();
                    filterParam = Context;
                }
            }

            if (DataProvider.Get.ExecuteScalar(connection, transaction, ContextSQL(filterParam) + sql + ContextSQLClear(filterParam), parameters.ToArray()) > 0)
                return true;
            return false;
        }
        #endregion

        #region Data updates
        /// <summary>
        /// Runs an update keyed on the object's key fields, with no context filter parameter.
        /// </summary>
        public List<KeyFieldProperty> UpdateObject(object objectToUpdate, ConnectionShuttle connection = null, IDbTransaction transaction = null, string tableName = null)
        {
            return UpdateObjectInTable(connection, transaction, objectToUpdate, tableName, null);
        }

        /// <summary>
        /// This method intends to save an object- first attempting to insert, then falling back on update if
        /// the insert cannot be computed. This is somewhat intensive from a speed perspective, because it
        /// executes multiple queries sequentially- consider using a more specific method in time critical applications.
        /// </summary>
        /// <param name="objectToUpdate"></param>
        /// <param name="connection"></param>
        /// <param name="transaction"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public List<KeyFieldProperty> SaveObject(object objectToUpdate, ConnectionShuttle connection = null, IDbTransaction transaction = null, string tableName = null, object filterParam = null)
        {
            try
            {
                return insertObjectToTable(connection, transaction, objectToUpdate, tableName, filterParam);
            }
            catch (Exception)
            {
                // if the insert failed, assume we need to perform an update.
                return UpdateObjectInTable(connection, transaction, objectToUpdate, tableName, filterParam);
            }
        }

        /// <summary>
        /// Batches one statement per object into a single command, with counter as a suffix so that
        /// parameter names stay unique across objects. For example, column Name becomes parameter
        /// Name1 for the first object and Name2 for the second.
        /// </summary>
        public void SaveObjectList<T>(List<T> objectsToSave, ConnectionShuttle connection = null, IDbTransaction transaction = null, object filterParam = null)
                    where T : class, new()
        {
            string tableName = GetTableName(typeof(T));

            string sqlToExecute = "";
            List<DataParameter> parameters = new List<DataParameter>();

            int counter = 0;
            foreach (T objectToSave in objectsToSave)
            {
                var sourceObject = objectToSave as object;
                counter++;
                List<KeyFieldProperty> keyfields = DataLayer.GetDataLayer.GetKeyFieldProperties(sourceObject.GetType().GetMembers(), sourceObject);

                if (keyfields.Count() == 0)
                {
                    throw new Exception("Could not get key fields");
                }

                // One statement is appended per key field. A type with several key fields
                // therefore produces several statements for the same object.
                foreach (KeyFieldProperty keyfield in keyfields)
                {
                    // A key value that parses to an integer above zero marks an existing row and
                    // produces an UPDATE. A null or non-positive key produces an INSERT. A
                    // non-integer key makes int.Parse throw.
                    if (keyfield.Value != null && int.Parse(keyfield.Value.ToString()) > 0)
                    {
                        sqlToExecute += string.Format("{0}", updateStatementBuild(sourceObject, counter.ToString(), tableName, parameters));
                    }
                    else
                    {
                        sqlToExecute += string.Format("{0}", insertStatementBuild(sourceObject, counter.ToString(), tableName, parameters));
                    }
                }
            }

            try
            {
                if (Context != null)
                {
                    if (filterParam == null)
                    {
                        parameters.Add(new DataParameter("dataLayerContext", Context, DataParameter.ParamDirection.Input));
                        filterParam = Context;
                    }
                }
                // The whole batch runs as one command, so the caller's transaction, if one is
                // given, covers every statement. Any failure is wrapped with its message only.
                DataProvider.Get.ExecuteNonQuery(connection, transaction, ContextSQL(filterParam) + sqlToExecute + ContextSQLClear(filterParam), parameters.ToArray());
            }
            catch (Exception e)
            {
                throw new Exception("Update statement failed: " + e.Message);
            }
        }

        /// <summary>
        /// Same as the generic SaveObjectList, but the table name comes from the given type while
        /// each object's own type supplies the members. The wrapped exception includes the full
        /// inner exception text.
        /// </summary>
        public void SaveObjectList(Type type, ConnectionShuttle connection, IDbTransaction transaction, List<object> objectsToSave, object filterParam = null)
        {
            string tableName = GetTableName(type);

            string sqlToExecute = "";
            List<DataParameter> parameters = new List<DataParameter>();

            int counter = 0;
            foreach (var sourceObject in objectsToSave)
            {
                counter++;
                List<KeyFieldProperty> keyfields = DataLayer.GetDataLayer.GetKeyFieldProperties(sourceObject.GetType().GetMembers(), sourceObject);

                if (keyfields.Count() == 0)
                {
                    throw new Exception("Could not get key fields");
                }

                foreach (KeyFieldProperty keyfield in keyfields)
                {
                    if (keyfield.Value != null && int.Parse(keyfield.Value.ToString()) > 0)
                    {
                        sqlToExecute += string.Format("{0}", updateStatementBuild(sourceObject, counter.ToString(), tableName, parameters));
                    }
                    else
                    {
                        sqlToExecute += string.Format("{0}", insertStatementBuild(sourceObject, counter.ToString(), tableName, parameters));
                    }
                }
            }

            try
            {
                if (Context != null)
                {
                    if (filterParam == null)
                    {
                        parameters.Add(new DataParameter("dataLayerContext", Context, DataParameter.ParamDirection.Input));
                        filterParam = Context;
                    }
                }
                DataProvider.Get.ExecuteNonQuery(connection, transaction, ContextSQL(filterParam) + sqlToExecute + ContextSQLClear(filterParam), parameters.ToArray());
            }
            catch (Exception e)
            {
                throw new Exception("Update statement failed: " + e);
            }
        }

        /// <summary>
        /// Builds one INSERT for a batch. Every column parameter name ends with the seed, so
        /// several statements can share one parameter list without name clashes.
        /// </summary>
        protected string insertStatementBuild(object sourceObject, string seed, string tableName, List<DataParameter> parameters)
        {
            Type type = sourceObject.GetType();
            MemberInfo[] objectMembers = type.GetMembers();
            string sqlQuery = "INSERT INTO {0} ({1}) VALUES ({2});";
            object dataValue = null;
            string dataValue2 = "";
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();

            if (string.IsNullOrEmpty(tableName))
                tableName = GetTableName(type);

            foreach (MemberInfo member in objectMembers)
            {
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    DataAttributes.DataMappingAttribute[] mappingMemberAttributes = null;
                    if (member is FieldInfo)
                    {
                        var field = member as FieldInfo;
                        mappingMemberAttributes = field.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];
                        dataValue = field.GetValue(sourceObject);
                    }
                    else if (member is PropertyInfo)
                    {
                        var property = member as PropertyInfo;
                        mappingMemberAttributes = property.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];
                        dataValue = property.GetValue(sourceObject, null);
                    }

                    foreach (var mappingMember in mappingMemberAttributes)
                    {
                        // Columns whose mapping is not writable, such as identity columns, are
                        // left out of the insert.
                        if (!mappingMember.CanWrite) continue;
                        if (!string.IsNullOrEmpty(mappingMember.TableName)) if (!mappingMember.TableName.Equals(tableName)) continue;
                        sb1.Append((sb1.Length > 0 ? ", " : "") + string.Format(SQLFieldName, mappingMember.FieldName));
                        sb2.Append((sb2.Length > 0 ? ", " : "") + string.Format(SQLVariable, mappingMember.FieldName) + seed);

                        if (dataValue is string && dataValue != null)
                        {
                            dataValue2 = dataValue.ToString();
                            dataValue = dataValue2.Trim();
                        }
                        parameters.Add(new DataParameter(mappingMember.FieldName + seed, dataValue, DataParameter.ParamDirection.Input));
                    }
                }
            }

            return string.Format(sqlQuery, GetFieldName(tableName), sb1.ToString(), sb2.ToString());
        }

        /// <summary>
        /// Builds update statement from a send-by-value given type. Some parameters are optional (objectToUpdate, tableName).
        /// </summary>
        /// <param name="sourceObject">Object to update from (must contain data attribute and data key attribute)</param>
        /// <param name="seed">Seed for parameterization of the update statement</param>
        /// <param name="tableName">Table name, if supplied</param>
        /// <param name="parameters">Passes up the list of DataParameters that are to be used with this update statement.</param>
        /// <returns>String of the built update statement.</returns>
        protected string updateStatementBuild(object sourceObject, string seed, string tableName, List<DataParameter> parameters)
        {
            Type type = sourceObject.GetType();
            MemberInfo[] objectMembers = sourceObject.GetType().GetMembers();
            string sqlQuery = "UPDATE {0} SET {1} WHERE {2} = @ID" + seed + ";";
            object dataValue = null;
            string dataValue2 = "";
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            string whereClause = string.Empty;

            List<KeyFieldProperty> keyFields = GetKeyFieldProperties(sourceObject);
            var possibleTableMappings = type.GetCustomAttributes(typeof(DataAttributes.TableMappingAttribute), false) as DataAttributes.TableMappingAttribute[];
            if (string.IsNullOrEmpty(tableName))
                if (possibleTableMappings.Length == 1)
                    tableName = possibleTableMappings[0].TableName;

            if (string.IsNullOrEmpty(tableName))
            {
                WELROBEXLogging.WELROBEXLog.Error("Could not discover tablename for update statement, trying to update object " + type.ToString(), "updateStatementBuild");
                throw new Exception("Could not discover tablename");
            }

            foreach (MemberInfo member in objectMembers)
            {
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    DataAttributes.DataMappingAttribute[] mappingMemberAttributes = null;
                    if (member is FieldInfo)
                    {
                        var field = member as FieldInfo;
                        mappingMemberAttributes = field.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];
                        if (mappingMemberAttributes != null && mappingMemberAttributes.Count() > 0)
                            dataValue = field.GetValue(sourceObject);
                    }
                    else if (member is PropertyInfo)
                    {
                        var property = member as PropertyInfo;
                        mappingMemberAttributes = property.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];
                        if (mappingMemberAttributes != null && mappingMemberAttributes.Count() > 0)
                            dataValue = property.GetValue(sourceObject, null);
                    }

                    foreach (var mappingMember in mappingMemberAttributes)
                    {
                        if (!mappingMember.CanWrite) continue;
                        // Members that are not writable, or are marked as not updatable, are left
                        // out of the SET list.
                        if (!mappingMember.CanUpdate) continue;
                        if (!string.IsNullOrEmpty(mappingMember.TableName)) if (!mappingMember.TableName.Equals(tableName)) continue;

                        sb1.Append((sb1.Length > 0 ? ", " : "") + string.Format(SQLFieldName, mappingMember.FieldName));
                        sb1.Append(" = " + string.Format(SQLVariable, mappingMember.FieldName) + seed);
                        if (dataValue is string && dataValue != null)
                        {
                            dataValue2 = dataValue.ToString();
                            dataValue = dataValue2.Trim();
                        }

                        parameters.Add(new DataParameter(mappingMember.FieldName + seed, dataValue, DataParameter.ParamDirection.Input));
                    }
                }
            }

            // Key field names are appended without a separator into the single WHERE slot, which
            // is compared against @ID plus the seed. A type is therefore expected to have exactly
            // one key field here.
            if (keyFields != null)
            {
                foreach (KeyFieldProperty keyField in keyFields)
                {
                    whereClause += keyField.FieldName;
                    parameters.Add(new DataParameter("ID" + seed, keyField.Value, DataParameter.ParamDirection.Input));
                }
            }
            else
            {
                WELROBEXLogging.WELROBEXLog.Error("Update statement failed. Could not discover key fields. Trying to update object " + type.ToString(), "updateStatementBuild");
                throw new Exception("Update statement could not discover key fields");
            }

            var result = string.Format(sqlQuery, GetFieldName(tableName), sb1.ToString(), whereClause);

            return result;
        }

        /// <summary>
        /// Inserts the object and returns its key fields, or the generated identity when the key is
        /// not writable.
        /// </summary>
        public List<KeyFieldProperty> InsertObject(ConnectionShuttle connection = null, IDbTransaction transaction = null,  object objectToSave = null, string tableName = null, object filterParam = null)
        {
            return insertObjectToTable(connection, transaction, objectToSave, tableName, filterParam);
        }
        #endregion

        #region UpdateObjectMember
        /// <summary>
        /// Sets a single column of type T to the value of updateTo on every row matched by criteria
        /// or by the parameters.
        /// </summary>
        public int UpdateObjectMember<T>(
            DataParameter updateTo,
            ConnectionShuttle connection = null,
            IDbTransaction transaction = null,
            string memberName = null,
            string criteria = null,
            params DataParameter[] parameters) where T : class, new()
        {
            return UpdateObjectMember(typeof(T), updateTo, connection, transaction, memberName, criteria, null, parameters);
        }

        public int UpdateObjectMember(
            Type type,
            DataParameter updateTo,
            ConnectionShuttle connection = null,
            IDbTransaction transaction = null,
            string memberName = null,
            string criteria = null,
            object filterParam = null,
            params DataParameter[] parameters)
        {
            var tableName = GetTableName(type);

            var member = new List<string>();
            member.Add(memberName);

            var updateFieldName = GetTableSelects(GetMembers(type, member), tableName).Replace(GetFieldName(tableName) + ".", string.Empty);

            // The SET target is the single column mapped to memberName. The value is bound through
            // updateTo's name, and updateTo is appended to the parameters only after the WHERE
            // clause has been built, so it never becomes a filter.
            string sqlToExecute = string.Format("UPDATE {0} SET {1}={2} {3};", GetFieldName(tableName), updateFieldName, string.Format(SQLVariable, updateTo.Name), BuildWhere(tableName, criteria, parameters));

            if (Context != null)
            {
                if (filterParam == null)
                {
                    var parametersList = parameters.ToList();
                    parametersList.Add(new DataParameter("dataLayerContext", Context, DataParameter.ParamDirection.Input));
                    parameters = parametersList.ToArray();
                    filterParam = Context;
                }
            }

            return DataProvider.Get.ExecuteNonQuery(connection, transaction, ContextSQL(filterParam) + sqlToExecute + ContextSQLClear(filterParam), AddItemToArray(updateTo, parameters));
        }
        #endregion

        /// <summary>
        /// Inserts one object. With exactly one key field, StandardIdentitySQL is appended, so
        /// ExecuteScalar returns the generated identity. That identity is returned as a
        /// non-editable key field.
        /// </summary>
        protected List<KeyFieldProperty> insertObjectToTable(ConnectionShuttle connection, IDbTransaction transaction, object sourceObject, string tableName, object filterParam)
        {
            Type type = sourceObject.GetType();
            MemberInfo[] objectMembers = type.GetMembers();
            List<KeyFieldProperty> keyFields = new List<KeyFieldProperty>();
            if (sourceObject != null)
            {
                keyFields = GetKeyFieldProperties(sourceObject);
            }
            string sqlQuery = "INSERT INTO {0} ({1}) VALUES ({2});";
            object dataValue = null;
            string dataValue2 = "";
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            string whereClause = "";
            List<DataParameter> parameters = new List<DataParameter>();

            if (string.IsNullOrEmpty(tableName))
                tableName = GetTableName(type);

            // The two builders are passed in swapped order on purpose. sb2 collects the column
            // list and sb1 the variable list, which matches slots {1} and {2} of the INSERT
            // template.
            GetValuesFromObjectMembers(objectMembers, type, tableName, sourceObject, sb2, sb1, dataValue, dataValue2, parameters, false);

            if (keyFields.Count() == 1) sqlQuery += StandardIdentitySQL;

            whereClause = string.Format(sqlQuery, GetFieldName(tableName), sb2.ToString(), sb1.ToString());

            if (Context != null)
            {
                if (filterParam == null)
                {
                    parameters.Add(new DataParameter("dataLayerContext", Context, DataParameter.ParamDirection.Input));
                    filterParam = Context;
                }
            }

            // When any key field is writable, the key values already come from the object, so the
            // keys are returned unchanged. Otherwise the scalar result becomes the key value.
            if (keyFields.Any(x => x.Editable))
            {
                DataProvider.Get.ExecuteScalar(connection, transaction, ContextSQL(filterParam) + whereClause + ContextSQLClear(filterParam), parameters.ToArray());
                return keyFields;
            }
            
            return new List<KeyFieldProperty>{
                new KeyFieldProperty(keyFields[0].FieldName, DataProvider.Get.ExecuteScalar(connection, transaction, ContextSQL(filterParam) + whereClause + ContextSQLClear(filterParam), parameters.ToArray()), false) 
            };               
        }

        protected List<KeyFieldProperty> UpdateObjectInTable(ConnectionShuttle connection, IDbTransaction transaction, object sourceObject, string tableName, object filterParam = null)
        {
            Type type = sourceObject.GetType();
            MemberInfo[] objectMembers = sourceObject.GetType().GetMembers();
            string sqlQuery = "UPDATE {0} SET {1} WHERE {2};";
            object dataValue = null;
            string dataValue2 = "";
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            string whereClause = string.Empty;
            string sqlToExecute = "";
            List<DataParameter> parameters = new List<DataParameter>();

            List<KeyFieldProperty> keyFields = GetKeyFieldProperties(sourceObject);
            var possibleTableMappings = type.GetCustomAttributes(typeof(DataAttributes.TableMappingAttribute), false) as DataAttributes.TableMappingAttribute[];
            if (string.IsNullOrEmpty(tableName))
                if (possibleTableMappings.Length == 1)
                    tableName = possibleTableMappings[0].TableName;

            if (string.IsNullOrEmpty(tableName))
            {
                WELROBEXLogging.WELROBEXLog.Error("Could not discover tablename for update statement, trying to update object " + type.ToString(), "updateObjectInTable");
                throw new Exception("Could not discover tablename");
            }

            GetValuesFromObjectMembers(objectMembers, type, tableName, sourceObject, sb2, sb1, dataValue, dataValue2, parameters, true);

            if (keyFields != null)
            {
                foreach (KeyFieldProperty keyField in keyFields)
                {
                    if (keyFields.IndexOf(keyField) > 0) whereClause += " and ";
                    whereClause += GetFieldName(keyField.FieldName) + " = @" + keyField.FieldName;
                    // A key column that is also a mapped, writable column already has a parameter
                    // with the same name. It is not added a second time, since duplicate parameter
                    // names would clash.
                    if (parameters.FindAll(x => x.Name == keyField.FieldName).Count == 0)
                    {
                        parameters.Add(new DataParameter(keyField.FieldName, keyField.Value, DataParameter.ParamDirection.Input));
                    }
                }
            }
            else
            {
                WELROBEXLogging.WELROBEXLog.Error("Update statement failed. Could not discover key fields. Trying to update object " + type.ToString(), "updateObjectInTable");
                throw new Exception("Update statement failed. Could not discover key fields. Trying to update object " + type.ToString());
            }

            sqlToExecute = string.Format(sqlQuery, GetFieldName(tableName), sb1.ToString(), whereClause);

            if (Context != null)
            {
                if (filterParam == null)
                {
                    parameters.Add(new DataParameter("dataLayerContext", Context, DataParameter.ParamDirection.Input));
                    filterParam = Context;
                }
            }
            
            try
            {
                // With a writable key, the original key list is returned. Otherwise one key field
                // is returned whose value is the affected row count from ExecuteNonQuery, not a
                // key value.
                if (keyFields.Any(x => x.Editable))
                {
                    DataProvider.Get.ExecuteScalar(connection, transaction, ContextSQL(filterParam) + sqlToExecute + ContextSQLClear(filterParam), parameters.ToArray());
                    return keyFields;
                }
                return new List<KeyFieldProperty>{
                    new KeyFieldProperty(keyFields[0].FieldName, DataProvider.Get.ExecuteNonQuery(connection, transaction, ContextSQL(filterParam) + sqlToExecute + ContextSQLClear(filterParam), parameters.ToArray()), false) 
                };               
            }
            catch (Exception e)
            {
                WELROBEXLogging.WELROBEXLog.Exception("Update statement failed. Trying to update object " + type.ToString() + e.ToString(), "updateObjectInTable", e);
                throw new Exception("Update statement failed. Trying to update object " + type.ToString() + e.ToString());
            }
        }

        private void GetValuesFromObjectMembers(
            MemberInfo[] objectMembers,
            Type sourceObjectType,
            string tableName,
            object sourceObject,
            StringBuilder fieldBuilder,
            StringBuilder paramBuilder,
            object dataValue,
            string dataValue2,
            List<DataParameter> parameters,
            bool isUpdate)
        {
            // Shared by insert and update. For each mapped, writable member, it appends the column
            // name to fieldBuilder and the variable to paramBuilder, and adds a parameter named
            // after the column. With isUpdate set, each paramBuilder entry takes the form "column
            // = variable" instead of the variable alone.
            foreach (MemberInfo member in objectMembers)
            {
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    // The reflection cache is consulted before reading attributes. A member that
                    // is not cached and has exactly one mapping attribute is added to the cache.
                    // When the type has no cache entry yet, one is created.
                    var cache = ReflectionCache.GetCacheObject(sourceObjectType);
                    DataAttributes.DataMappingAttribute[] mappingMemberAttributes = null;
                    if (cache != null)
                    {
                        var thisCacheObject = cache.GetCacheMember(member.Name);
                        if (thisCacheObject != null)
                        {
                            mappingMemberAttributes = thisCacheObject.Attributes.ToArray();
                        }
                    }
                    
                    if (mappingMemberAttributes == null)
                    {
                        var attribs = member.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];
                        if (attribs.Length == 1)
                        {
                            // Any exception while filling the cache is swallowed. The attributes
                            // were already assigned at the top of the try block, so the member is
                            // still mapped.
                            try{

                                mappingMemberAttributes = attribs;
                                var dr = new ReflectionCacheMember();
                                dr.Name = member.Name;
                                dr.Attributes = new List<DataAttributes.DataMappingAttribute>();
                                    dr.Attributes.AddRange(attribs);
                                dr.ColumnName = attribs[0].FieldName;
                                if (cache == null)
                                {
                                    cache = new ReflectionCacheObject();
                                    ReflectionCache.ReflectionTables.Add(cache);
                                }
                                cache.Members.Add(dr);
                                cache.ObjectName = sourceObjectType.Name;
                                cache.TableName = tableName;
                                
                            }
                            catch{}
                        }
                    }

                    if (mappingMemberAttributes != null)
                    {
                        if (member is FieldInfo)
                        {
                            var field = member as FieldInfo;
                            dataValue = field.GetValue(sourceObject);
                        }
                        else if (member is PropertyInfo)
                        {
                            var property = member as PropertyInfo;
                            dataValue = property.GetValue(sourceObject, null);
                        }

                        foreach (var mappingMember in mappingMemberAttributes)
                        {
                            if (!mappingMember.CanWrite) continue;
                            // A mapping whose TableName differs from the target table belongs to a
                            // joined table, so it is left out of this write.
                            if (!string.IsNullOrEmpty(mappingMember.TableName)) if (!mappingMember.TableName.Equals(tableName)) continue; // Mapping table name overrides, e.g. joined table column mapping

                            fieldBuilder.Append((fieldBuilder.Length > 0 ? ", " : "") + GetFieldName(mappingMember.FieldName));
                            paramBuilder.Append((paramBuilder.Length > 0 ? ", " : "") + (isUpdate ? GetFieldName(mappingMember.FieldName) + " = " : "") + GetVariableName(mappingMember.FieldName));

                            // String values are trimmed before they are bound. For example, "abc
                            // " is stored as "abc".
                            if (dataValue is string && dataValue != null)
                            {
                                dataValue2 = dataValue.ToString();
                                dataValue = dataValue2.Trim();
                            }

                            parameters.Add(new DataParameter(mappingMember.FieldName, dataValue, DataParameter.ParamDirection.Input));
                        }

                        // The first member found with exactly one unique key attribute is recorded
                        // as the cached key name, and only while none is set yet.
                        if (string.IsNullOrEmpty(cache.PKName))
                        {
                            var keys = member.GetCustomAttributes(typeof(DataAttributes.TableUniqueKeyAttribute), false) as DataAttributes.TableUniqueKeyAttribute[];
                            if (keys.Length == 1)
                            {
                                cache.PKName = member.Name;
                            }
                        }
                    }
                }
            }
        }
        #region ArchiveObject
        /// <summary>
        /// Archive a single object in the database.
        /// </summary>
        /// <param name="objectToArchive">Object to archive (DB Object required.... But you were already going to have one of those wouldn't you?)</param>
        /// <returns>Bool of success</returns>
        public bool ArchiveObject(object objectToArchive, string tableName = null, object filterParam = null)
        {
            // Archiving sets the archive flag column instead of deleting the row. The identity
            // comes from the non-writable mapped member, and the flag from the member marked
            // ArchiveFlag.
            Type type = objectToArchive.GetType();
            MemberInfo[] objectMembers = objectToArchive.GetType().GetMembers();
            object dataValue = null;
            StringBuilder sb1 = new StringBuilder();
            StringBuilder sb2 = new StringBuilder();
            string sqlToExecute = "";
            List<DataParameter> parameters = new List<DataParameter>();
            int returnValue = -1;

            if (string.IsNullOrEmpty(tableName))
            {
                var possibleTableMappings = type.GetCustomAttributes(typeof(DataAttributes.TableMappingAttribute), false) as DataAttributes.TableMappingAttribute[];
                if (possibleTableMappings.Length == 1)
                    tableName = possibleTableMappings[0].TableName;
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new DataException("No table name was available specified/discoverable from object to save.");
            }

            // Building variables
            int identityVal = 0;
            string identityName = string.Empty;
            string archName = string.Empty;
            string archType = null;

            foreach (MemberInfo member in objectMembers)
            {
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    DataAttributes.DataMappingAttribute[] mappingMemberAttributes = null;
                    string memberType = null;
                    if (member is FieldInfo)
                    {
                        var field = member as FieldInfo;
                        mappingMemberAttributes = field.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];
                        dataValue = field.GetValue(objectToArchive);
                        memberType = field.FieldType.Name;
                    }
                    else if (member is PropertyInfo)
                    {
                        var property = member as PropertyInfo;
                        mappingMemberAttributes = property.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];
                        dataValue = property.GetValue(objectToArchive, null);
                        memberType = property.PropertyType.Name;
                    }

                    foreach (var mappingMember in mappingMemberAttributes)
                    {
                        // A non-writable mapping is taken as the identity. Its value must parse as
                        // an integer, and it is bound as @Identity.
                        if (!mappingMember.CanWrite)
                        {
                            identityVal = int.Parse(dataValue.ToString());
                            identityName = mappingMember.FieldName;
                            parameters.Add(new DataParameter("Identity", identityVal, DataParameter.ParamDirection.Input));
                        }
                        else if (mappingMember.ArchiveFlag)
                        {
                            archName = mappingMember.FieldName;
                            archType = memberType;
                        }
                    }
                }
            }

            // Both an identity above zero and an archive column are required; otherwise a
            // DataException is thrown.
            if (identityVal > 0 && !string.IsNullOrEmpty(identityName) && !string.IsNullOrEmpty(archName))
            {
                // A Boolean member is flagged with 1. Any other member type is flagged with the
                // string 'Y'.
                string boolString = archType == "Boolean" ? "1" : "'Y'";
                string sqlQuery = "UPDATE {0} SET {1}=" + boolString + " WHERE {2}=@Identity;";

                sqlToExecute = string.Format(sqlQuery, GetFieldName(tableName), GetFieldName(archName), GetFieldName(identityName));

                if (Context != null)
                {
                    if (filterParam == null)
                    {
                        parameters.Add(new DataParameter("dataLayerContext", Context, DataParameter.ParamDirection.Input));
                        filterParam = Context;
                    }
                }
                // Always runs on a new connection with no transaction. It returns true only when
                // at least one row was affected.
                returnValue = Convert.ToInt32(DataProvider.Get.ExecuteNonQuery(null, null, ContextSQL(filterParam) + sqlToExecute + ContextSQLClear(filterParam), parameters.ToArray()));
             
                
            }
            else
            {
                throw new DataException("Cannot archive object as it either has no identity column, or archive flag.");
            }
            return returnValue > 0;
        }
        #endregion

        #region DeleteObject
        /// <summary>
        /// Deletes a single object in the database. Has the ability to filter by non key criteria, if specified.
        /// </summary>
        /// <param name="type">Type of the table to filter delete to, along with the values set in parameters</param>
        /// <param name="connection">SQL connection</param>
        /// <param name="transaction">Database IDbTransaction</param>
        /// <param name="tableName">Name of table to delete from</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="filterParam">Context object (for security reasons)</param>
        /// <param name="parameters">Global parameters for filtering the deletion criteria.</param>
        /// <returns>Bool representation of success/failure.</returns>
        public bool DeleteObject(Type type, ConnectionShuttle connection = null, IDbTransaction transaction = null, string tableName = null, string criteria = null, object filterParam = null, params DataParameter[] parameters)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                tableName = GetTableName(type);
            }
            // With no criteria and no parameters, BuildWhere returns "", and the statement deletes
            // every row in the table.
            string deleteSQL = @"Delete from " + GetFieldName(tableName);

            deleteSQL += BuildWhere(tableName, criteria, parameters.ToArray());

            // The "SELECT 1" suffix gives ExecuteScalar a positive result once the delete has run,
            // so true means the statement ran, not that rows were removed.
            deleteSQL = deleteSQL + "; SELECT 1;";

            if (Context != null)
            {
                if (filterParam == null)
                {
                    var parametersList = parameters.ToList();
                    parametersList.Add(new DataParameter("dataLayerContext", Context, DataParameter.ParamDirection.Input));
                    parameters = parametersList.ToArray();
                    filterParam = Context;
                }
            }

            if (DataProvider.Get.ExecuteScalar(connection, transaction, ContextSQL(filterParam) + deleteSQL + ContextSQLClear(filterParam), parameters.ToArray()) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Deletes a single object in the database, from an actual (DB) class instance object.
        /// </summary>
        /// <param name="objectToDelete">Class instance object</param>
        /// <returns>Bool representation of success/failure.</returns>
        public bool DeleteObject(object objectToDelete, object filterParam = null)
        {
            // Deletes by the object's key values only; every key field becomes an equality in the
            // WHERE clause.
            Type type = objectToDelete.GetType();

            string tableName = GetTableName(type);
            List<KeyFieldProperty> keyFields = GetKeyFieldProperties(objectToDelete);

            string deleteSQL = @"Delete from " + GetFieldName(tableName);

            List<DataParameter> parameters = new List<DataParameter>();
            foreach (KeyFieldProperty keyField in keyFields)
            {
                parameters.Add(new DataParameter(keyField.FieldName, keyField.Value, DataParameter.ParamDirection.Input));
            }

            deleteSQL += BuildWhere(tableName, string.Empty, parameters.ToArray()) + "; SELECT 1;";

            if (Context != null)
            {
                if (filterParam == null)
                {
                    parameters.Add(new DataParameter("dataLayerContext", Context, DataParameter.ParamDirection.Input));
                    filterParam = Context;
                }
            }

            if (DataProvider.Get.ExecuteScalar(null, null, ContextSQL(filterParam) + deleteSQL + ContextSQLClear(filterParam), parameters.ToArray()) > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Deletes a single object in the database, of generic type T, specifying the where clause & parameters.
        /// </summary>
        /// <typeparam name="T">Type of the table to filter delete to, along with the values set in parameters</typeparam>
        /// <param name="connection">SQL connection</param>
        /// <param name="transaction">Database IDbTransaction</param>
        /// <param name="tableName">Name of table to delete from</param>
        /// <param name="criteria">If provided, SQL snippet that replaces the auto-generated where string</param>
        /// <param name="filterParam">Context object (for security reasons)</param>
        /// <param name="parameters">Global parameters for filtering the deletion criteria.</param>
        /// <returns>Bool representation of success/failure.</returns>
        public bool DeleteObject<T>(ConnectionShuttle connection = null, IDbTransaction transaction = null, string tableName = null, string criteria = null, object filterParam = null, params DataParameter[] parameters)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                tableName = GetTableName<T>();
            }

            string deleteSQL = @"Delete from " + GetFieldName(tableName) + " ";
            deleteSQL += BuildWhere(tableName, criteria, parameters);

            deleteSQL = deleteSQL + "; SELECT 1;";

            if (Context != null)
            {
                if (filterParam == null)
                {
                    var parametersList = parameters.ToList();
                    parametersList.Add(new DataParameter("dataLayerContext", Context, DataParameter.ParamDirection.Input));
                    parameters = parametersList.ToArray();
                    filterParam = Context;
                }
            }

            if (DataProvider.Get.ExecuteScalar(connection, transaction, ContextSQL(filterParam) + deleteSQL + ContextSQLClear(filterParam), parameters.ToArray()) > 0)
                return true;
            return false;
        }
        #endregion

        #region private methods

                   
        protected string BuildSelections<T>(string tableName) where T : class, new()
        {
            return BuildSelections(typeof(T), tableName);
        }
        /// <summary>
        /// Builds the select list from the mapping attributes. Columns of the main table are
        /// qualified with tableName. Mapped joined-table columns are qualified with their own table
        /// and aliased to AliasName, which PopulateObjectFromData reads back.
        /// </summary>
        protected string BuildSelections(Type type, string tableName)
        {
            string returnVal = string.Empty;
            MemberInfo[] objectMembers = type.GetMembers();

            if (string.IsNullOrEmpty(tableName))
            {
                tableName = GetTableName(type);
            }

            foreach (MemberInfo member in objectMembers)
            {
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    DataAttributes.DataMappingAttribute[] mappingMemberAttributes = null;

                    // Only way I could think of to sort property from field and get attributes cleanly

                    if (member is FieldInfo)
                    {
                        var field = member as FieldInfo;
                        mappingMemberAttributes = field.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];
                    }
                    else if (member is PropertyInfo)
                    {
                        var property = member as PropertyInfo;
                        mappingMemberAttributes = property.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];
                    }

                    foreach (var mappingMember in mappingMemberAttributes)
                    {
                        if (!string.IsNullOrEmpty(returnVal))
                            returnVal += ", ";
                        
                        if (string.IsNullOrEmpty(mappingMember.TableName))
                            returnVal += string.Format(SQLFieldName, tableName) + "." + string.Format(SQLFieldName, mappingMember.FieldName);
                        else // there is a table mapping, use that instead- and alias value...
                            returnVal += string.Format(SQLFieldName, mappingMember.TableName) + "." + string.Format(SQLFieldName, mappingMember.FieldName) + " AS " + string.Format(SQLFieldName, mappingMember.AliasName);
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Fills object from the source table using the object type of T.
        /// </summary>
        /// <typeparam name="T">Type of object to construct (must have mapping attribute decl'd on properties and fields)</typeparam>
        /// <param name="sourcereader">Datareader datasource</param>
        protected T PopulateObjectFromData<T>(IDataReader sourcereader, string dataSourceName = null) where T : class, new()
        {
            return PopulateObjectFromData(typeof(T), sourcereader, null) as T;
        }
        /// <summary>
        /// Builds one instance of the type from the current reader row. Every member carrying a
        /// data mapping attribute is read from the column named by the attribute's AliasName. The
        /// type must have a public parameterless constructor, because Activator.CreateInstance is
        /// used.
        /// </summary>
        protected object PopulateObjectFromData(Type type, IDataReader sourcereader, string dataSourceName = null)
        {
            var objectFields = ReflectionCache.GetCacheObject(type);
            string tableName = string.Empty;

            if ((type.GetCustomAttributes(typeof(DataAttributes.TableMappingAttribute), false) as DataAttributes.TableMappingAttribute[]).Length > 0)
                tableName = (type.GetCustomAttributes(typeof(DataAttributes.TableMappingAttribute), false) as DataAttributes.TableMappingAttribute[])[0].TableName;

            Object returnObject = Activator.CreateInstance(type);
            MemberInfo[] objectMembers = returnObject.GetType().GetMembers();

            foreach (MemberInfo member in objectMembers)
            {
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    DataAttributes.DataMappingAttribute mappingMemberAttribute = null;

                    bool isNewCacheObject = false;
                    // Looks in the reflection cache first. When the type has a cache entry but
                    // this member is not in it, the member is flagged so that it is added to the
                    // existing entry further down.
                    if (objectFields != null)
                    {
                        var thisCacheObject = objectFields.GetCacheMember(member.Name);
                        if(thisCacheObject != null){
                            mappingMemberAttribute = thisCacheObject.Attributes.Find(x => x.GetType() == typeof(DataAttributes.DataMappingAttribute));
                        }
                        else isNewCacheObject = true;
                    }

                    // Reflection is used only when the cache gave nothing, and only a member with
                    // exactly one mapping attribute is mapped.
                    if (mappingMemberAttribute == null)
                    {
                        var attribs = member.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];
                        if (attribs.Length == 1)
                        {
                            if (isNewCacheObject)
                            {
                                var dr = new ReflectionCacheMember();
                                dr.Name = member.Name;
                                dr.Attributes = new List<DataAttributes.DataMappingAttribute>();
                                dr.Attributes.AddRange(attribs);
                                dr.ColumnName = attribs[0].FieldName;

                                objectFields.Members.Add(dr);
                                mappingMemberAttribute = attribs[0];
                                
                            }
                            else
                            {
                                // When the type has no cache entry, a new cache object is created
                                // for this member and registered, together with the key member
                                // name if the member carries a unique key attribute. The type's
                                // later members are added to this entry.
                                if (tableName != null)
                                {
                                    var dr = new ReflectionCacheObject();
                                    mappingMemberAttribute = attribs[0];
                                    var fields = new ReflectionCacheMember();
                                    fields.Name = member.Name;
                                    fields.Attributes = new List<DataAttributes.DataMappingAttribute>();
                                    fields.Attributes.AddRange(attribs);
                                    fields.ColumnName = attribs[0].FieldName;
                                    dr.Members.Add(fields);
                                    dr.ObjectName = type.Name;
                                    dr.TableName = tableName;

                                    var keys = member.GetCustomAttributes(typeof(DataAttributes.TableUniqueKeyAttribute), false) as DataAttributes.TableUniqueKeyAttribute[];
                                    if (keys.Length == 1)
                                    {
                                        dr.PKName = member.Name;
                                    }
                                    ReflectionCache.ReflectionTables.Add(dr);
                                    objectFields = dr;
                                }
                            }
                        }
                    }

                    if (mappingMemberAttribute != null)
                    {
                        if (member is FieldInfo)
                        {
                            var field = member as FieldInfo;
                            // Fields are assigned the raw reader value without any conversion. A
                            // failure is only logged at verbose level, and the field keeps its
                            // default value.
                            try
                            {
                                field.SetValue(returnObject, sourcereader[mappingMemberAttribute.AliasName]);
                            }
                            catch (Exception e){
                                WELROBEXLogging.WELROBEXLog.Debug(String.Format("PopulateObjectFromData: An error occurred populating property '{1}' of object type: {0}.", type.Name, mappingMemberAttribute.FieldName) + e.ToString(), "populateObjectFromData", WELROBEXLogging.VerbosityLevel.Verbose);
                            }
                        }
                        else if (member is PropertyInfo)
                        {
                            var property = member as PropertyInfo;
                            dynamic searchvalues = DBNull.Value;
                            string propertyType = property.PropertyType != null ? property.PropertyType.Name.ToLower() : " ";
                            string propertyLength = "";

                            if (DatabaseType == DataBaseType.TSql)
                            {
                                int loopCount = 0;
                                while (loopCount < sourcereader.FieldCount)
                                {
                                    // For SQL Server, the schema table is scanned row by row to
                                    // find this column's type and size. Column 0 of each schema
                                    // row holds the column name, column 2 its size, and column
                                    // TSQLFieldTypeIndex its type name. These are used by the char
                                    // rule below.
                                    DataTable TSQLSchema = sourcereader.GetSchemaTable();
                                    //Get the 24th item out of the schema row- this is the SqlDb Type column- Check for this being Non Null.
                                    DataRow currentSqlSchemaRow = TSQLSchema.Rows[loopCount];
                                    if (currentSqlSchemaRow[0].ToString() == mappingMemberAttribute.FieldName)
                                    {
                                        propertyType = currentSqlSchemaRow[TSQLFieldTypeIndex].ToString();
                                        propertyLength = currentSqlSchemaRow[2].ToString();
                                    }
                                    loopCount++;
                                }
                            }

                            try
                            {
                                searchvalues = sourcereader[mappingMemberAttribute.AliasName];
                            }
                            catch (IndexOutOfRangeException e)
                            {
                                WELROBEXLogging.WELROBEXLog.Debug(String.Format("PopulateObjectFromData: An error occurred populating property '{1}' of object type: {0}.", type.Name, mappingMemberAttribute.FieldName) + e.ToString(), "populateObjectFromData", WELROBEXLogging.VerbosityLevel.Verbose);
                            }
                            // Convert from obj and use c# convert explicit method...
                            if (searchvalues.GetType() != typeof(DBNull))
                            {
                                try
                                {
                                    bool propertyInfoIsEnum = property.PropertyType.IsEnum;
                                    bool isNullableChar = false;

                                    // For a Nullable<T> property, the enum and char checks look at
                                    // the wrapped type, so that a nullable enum or nullable char
                                    // is handled the same way as the plain type.
                                    if (property.PropertyType.Name == "Nullable`1")
                                    {
                                        propertyInfoIsEnum = Nullable.GetUnderlyingType(property.PropertyType).IsEnum;
                                        isNullableChar = Nullable.GetUnderlyingType(property.PropertyType).Name == "Char";
                                    }

                                    // Columns read as a single character are converted with
                                    // Convert.ToChar, because the provider returns them as another
                                    // type that cannot be assigned to a char property. For MySQL
                                    // and SQLite this applies to a column reported as "char" or to
                                    // a nullable char property. For SQL Server it applies only
                                    // when the schema reports char or nchar with a length of "1".
                                    if (((DatabaseType == DataBaseType.MySql || DatabaseType == DataBaseType.SQLite) && (propertyType == "char" | isNullableChar)) || (DatabaseType == DataBaseType.TSql && (propertyType == "char" || propertyType == "nchar") && propertyLength == "1")) // SPECIAL RULE FOR CHAR TYPE-hack for mysql,sqlite
                                    {
                                        property.SetValue(returnObject, Convert.ToChar(searchvalues), null);
                                        // this sort of sucks in technique but it saves having to hack the table to fit my needs.
                                    }
                                    else if (propertyInfoIsEnum) // enum is always passed in as another type like int, short, etc
                                    {
                                        if (property.PropertyType.Name == "Nullable`1")
                                            property.SetValue(returnObject, Enum.ToObject(Nullable.GetUnderlyingType(property.PropertyType), searchvalues), null);
                                        else
                                            property.SetValue(returnObject, Enum.ToObject(property.PropertyType, searchvalues), null);
                                    }
                                    else
                                    {
                                        property.SetValue(returnObject, searchvalues, null);
                                    }
                                }
                                catch (ArgumentException e)
                                {
                                    throw new Exception("Object to be populated (" + type.FullName + ") does not match database schema- " + property.Name + " is invalid.", e);
                                }
                            }
                        }
                    }
                }
            }
            return returnObject;
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Resolves the table from T's table mapping attribute.
        /// </summary>
        protected string GetTableName<T>()
        {
            return GetTableName(typeof(T));
        }

        /// <summary>
        /// Exactly one table mapping attribute is required; none, or more than one, throws a
        /// DataException.
        /// </summary>
        protected string GetTableName(Type T)
        {
            var mappingTable = T.GetCustomAttributes(typeof(DataAttributes.TableMappingAttribute), false) as DataAttributes.TableMappingAttribute[];
            if (mappingTable.Length == 1)
            {
                return mappingTable[0].TableName;
            }
            else
                throw new DataException("No table name was available specified/discoverable from object to save.");
        }

        /// <summary>
        /// Starts from the quoted main table and appends each join's JoinStatement as given. A null
        /// joins list yields just the table.
        /// </summary>
        protected string BuildJoin(string tableName, List<JoinParameters> joins)
        {
            string returnJoin = string.Format(SQLFieldName, tableName);

            if( joins != null)
                foreach (JoinParameters join in joins)
                {
                    returnJoin += join.JoinStatement;
                }

            return returnJoin;
        }

        /// <summary>
        /// Returns criteria unchanged when it is given, so it must begin with "WHERE" itself.
        /// Otherwise it ANDs one equality per parameter, in order. Returns "" when there are no
        /// parameters.
        /// </summary>
        protected string BuildWhere(string tableName, string criteria, params DataParameter[] parameters)
        {
            if (string.IsNullOrEmpty(criteria))
            {
                if (parameters != null && parameters.Length > 0)
                {
                    string returnWhere = "WHERE ";

                    //processing paramterized values-dynamic
                    if (parameters != null)
                    {
                        foreach (DataParameter dataParameter in parameters)
                        {
                            if (dataParameter.ParamTableName != null)
                            {
                                // A parameter that has a ParamTableName is qualified with that
                                // table, for a filter on a joined column. Other parameters are
                                // qualified with the main table.
                                returnWhere += string.Format("{1}.{0} = " + SQLVariable, dataParameter.Name, GetFieldName(dataParameter.ParamTableName));
                                // The separator is decided by comparing names with the last
                                // parameter, so " AND " is left out after any parameter that
                                // shares its name with the last one.
                                if (parameters.Last().Name != dataParameter.Name)
                                {
                                    returnWhere += " AND ";
                                }
                            }
                            else
                            {
                                returnWhere += string.Format(GetFieldName(tableName) + "." + GetFieldName(dataParameter.Name) + " = " + SQLVariable, dataParameter.Name);
                                if (parameters.Last().Name != dataParameter.Name)
                                {
                                    returnWhere += " AND ";
                                }
                            }
                        }
                    }

                    return returnWhere;
                }
                return "";
            }
            else
            {
                return criteria;
            }
        }

        /// <summary>
        /// Matches the name against every cell of every schema row, not only the column-name cell.
        /// </summary>
        protected bool SchemaContainsField(string fieldPropertyName, DataTable schema)
        {
            foreach (DataRow testRow in schema.Rows)
            {
                foreach (DataColumn testCol in schema.Columns)
                {
                    if (testRow[testCol.ColumnName].ToString() == fieldPropertyName)
                    {
                        return true;
                    }

                }
            }
            return false;
        }

        /// <summary>
        /// Returns one entry per member that carries a unique key attribute, holding the mapped
        /// column name, the value (when sourceObject is given) and whether the column is writable.
        /// Throws when no key is found, so callers never see an empty list.
        /// </summary>
        public List<KeyFieldProperty> GetKeyFieldProperties(MemberInfo[] memberInfo, object sourceObject = null)
        {
            List<KeyFieldProperty> returnKeyFields = new List<KeyFieldProperty>();

            foreach (MemberInfo member in memberInfo)
            {
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    string fieldDBName = string.Empty;
                    object keyValue = null;
                    bool editable = true;

                    // Building variables
                    DataAttributes.TableUniqueKeyAttribute[] keyAttibutes = null;
                    DataAttributes.DataMappingAttribute[] mappingAttributes = null;

                    if (member is FieldInfo)
                    {
                        var field = member as FieldInfo;
                        keyAttibutes = field.GetCustomAttributes(typeof(DataAttributes.TableUniqueKeyAttribute), false) as DataAttributes.TableUniqueKeyAttribute[];
                        // The key column name is taken from the first mapping attribute only.
                        if (keyAttibutes != null && keyAttibutes.Length > 0) // false is for inherited attributes
                        {
                            mappingAttributes = field.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];

                            if (mappingAttributes != null)
                            {
                                fieldDBName = mappingAttributes[0].FieldName;
                                editable = mappingAttributes[0].CanWrite;
                            }
                            
                            if(sourceObject != null) keyValue = field.GetValue(sourceObject);
                        }
                    }
                    else if (member is PropertyInfo)
                    {
                        var property = member as PropertyInfo;
                        keyAttibutes = property.GetCustomAttributes(typeof(DataAttributes.TableUniqueKeyAttribute), false) as DataAttributes.TableUniqueKeyAttribute[];
                        if (keyAttibutes != null && keyAttibutes.Length > 0) // false is for inherited attributes
                        {
                            mappingAttributes = property.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];

                            if (mappingAttributes != null)
                            {
                                fieldDBName = mappingAttributes[0].FieldName;
                                editable = mappingAttributes[0].CanWrite;
                            }

                            if (sourceObject != null) keyValue = property.GetValue(sourceObject, null);
                        }
                    }

                    if (!string.IsNullOrEmpty(fieldDBName))
                        returnKeyFields.Add(new KeyFieldProperty(fieldDBName, keyValue, editable));
                }
            }
            if (returnKeyFields.Count == 0)
            {
                throw new Exception("Could not get key fields");
            }
            return returnKeyFields;
        }

        public List<KeyFieldProperty> GetKeyFieldProperties(object sourceObject)
        {
            MemberInfo[] memberInfo = sourceObject.GetType().GetMembers();
            return GetKeyFieldProperties(memberInfo, sourceObject);
        }

        /// <summary>
        /// Copies key values back onto the object's key members, matched by mapped column name, for
        /// example after an insert returns a generated identity. Keys with no match are left
        /// untouched.
        /// </summary>
        public object SaveKeyFields<T>(List<KeyFieldProperty> keyFields, object sourceObject)
        {
            MemberInfo[] memberInfo = sourceObject.GetType().GetMembers();

            foreach (MemberInfo member in memberInfo)
            {
                // 'init' fields
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    DataAttributes.TableUniqueKeyAttribute[] keyAttibutes = null;
                    DataAttributes.DataMappingAttribute[] MappingMemberAttributes = null;

                    if (member is FieldInfo)
                    {
                        var field = member as FieldInfo;
                        keyAttibutes = field.GetCustomAttributes(typeof(DataAttributes.TableUniqueKeyAttribute), false) as DataAttributes.TableUniqueKeyAttribute[];
                        if (keyAttibutes != null && keyAttibutes.Length > 0)
                        {
                            MappingMemberAttributes = field.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];
                            if (MappingMemberAttributes != null)
                            {
                                var valuecheck = keyFields.Where(x => x.FieldName == MappingMemberAttributes[0].FieldName).FirstOrDefault();
                                if (valuecheck != null)
                                    field.SetValue(sourceObject, valuecheck.Value);
                            }
                        }
                    }

                    else if (member is PropertyInfo)
                    {
                        var property = member as PropertyInfo;
                        keyAttibutes = property.GetCustomAttributes(typeof(DataAttributes.TableUniqueKeyAttribute), false) as DataAttributes.TableUniqueKeyAttribute[];
                        if (keyAttibutes != null && keyAttibutes.Length > 0)
                        {
                            MappingMemberAttributes = property.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];
                            if (MappingMemberAttributes != null)
                            {
                                var valuecheck = keyFields.Where(x => x.FieldName == MappingMemberAttributes[0].FieldName).FirstOrDefault();
                                if(valuecheck != null)
                                    property.SetValue(sourceObject, valuecheck.Value, null);
                            }
                        }
                    }
                }
            }

            return sourceObject;
        }

        /// <summary>
        /// Returns a new array with extraItem added at the end; the input array is not modified.
        /// </summary>
        public T[] AddItemToArray<T>(T extraItem, T[] array)
        {
            List<T> arrayList = array.ToList<T>();

            arrayList.Add(extraItem);
            return arrayList.ToArray<T>();
        }

        /// <summary>
        /// Turns the given members into "table.column" entries joined by ", ", with one entry for
        /// each mapping attribute. Members with no mapping contribute nothing.
        /// </summary>
        protected string GetTableSelects(List<MemberInfo> objectMembers, string tableName)
        {
            string returnVal = "";

            foreach (MemberInfo member in objectMembers.Where(x => x.MemberType == MemberTypes.Property || x.MemberType == MemberTypes.Field))
            {
                if (member.MemberType == MemberTypes.Property || member.MemberType == MemberTypes.Field)
                {
                    DataAttributes.DataMappingAttribute[] mappingMemberAttributes = null;

                    // Only way I could think of to sort property from field and get attributes cleanly
                    if (member is FieldInfo)
                    {
                        var field = member as FieldInfo;
                        mappingMemberAttributes = field.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];
                    }
                    else if (member is PropertyInfo)
                    {
                        var property = member as PropertyInfo;
                        mappingMemberAttributes = property.GetCustomAttributes(typeof(DataAttributes.DataMappingAttribute), false) as DataAttributes.DataMappingAttribute[];
                    }

                    foreach (var mappingMember in mappingMemberAttributes)
                    {
                        if (!string.IsNullOrEmpty(returnVal))
                            returnVal += ", ";

                        returnVal += string.Format("{0}.{1}", GetFieldName(tableName), GetFieldName(mappingMember.FieldName));
                    }
                }
            }

            return returnVal;
        }

        protected List<MemberInfo> GetMember<T>(string memberName)
        {
            var members = new List<string>();
            members.Add(memberName); // Probably not the right way to do this- but this allows passing in custom objects, that may not be of type T (as in the delegate for this method is T... but we can actually pass in objects here...)
            return GetMembers<T>(members);
        }

        /// <summary>
        /// This classes magic!
        /// Goes through member list to return object(provided via strings) member info for class T.
        /// </summary>
        /// <typeparam name="T">Type of Object</typeparam>
        /// <param name="memberNames">List of member names, in string format</param>
        /// <returns>List of MemberInfo objects</returns>
        protected List<MemberInfo> GetMembers<T>(List<string> memberNames)
        {
            // An instance is created only to reach its members, so T needs a public parameterless
            // constructor. An empty name list selects every public member. An unknown name adds
            // nothing.
            T someObj = Activator.CreateInstance<T>();
            var memberInfo = new List<MemberInfo>();
            if (memberNames.Count > 0)
            {
                foreach (string memberName in memberNames)
                {
                    memberInfo.AddRange(someObj.GetType().GetMember(memberName));
                }
            }
            else
            {
                memberInfo.AddRange(someObj.GetType().GetMembers());
            }
            return memberInfo;
        }

        protected List<MemberInfo> GetMember(Type type, string memberName)
        {
            var members = new List<string>();
            members.Add(memberName); // Probably not the right way to do this- but this allows passing in custom objects, that may not be of type T (as in the delegate for this method is T... but we can actually pass in objects here...)
            return GetMembers(type, members);
        }

        /// <summary>
        /// This classes magic!
        /// Goes through member list to return object(provided via strings) member info for the given type.
        /// </summary>
        /// <param name="type">Type of Object</param>
        /// <param name="memberNames">List of member names, in string format</param>
        /// <returns>List of MemberInfo objects</returns>
        protected List<MemberInfo> GetMembers(Type type, List<string> memberNames)
        {
            // An instance is created only to reach its members, so the type needs a public
            // parameterless constructor. An empty name list selects every public member.
            var someObj = Activator.CreateInstance(type);
            var memberInfo = new List<MemberInfo>();
            if (memberNames.Count > 0)
            {
                foreach (string memberName in memberNames)
                {
                    memberInfo.AddRange(someObj.GetType().GetMember(memberName));
                }
            }
            else
            {
                memberInfo.AddRange(someObj.GetType().GetMembers());
            }
            return memberInfo;
        }
        #endregion

        /// <summary>
        /// Quotes a name with the provider format of the current DataLayer, not of this instance,
        /// for example producing "[Name]" when the format is "[{0}]".
        /// </summary>
        public static string GetFieldName(string rawName)
        {
            return string.Format(DataLayer.GetDataLayer.SQLFieldName, rawName);
        }

        public static string GetVariableName(string rawName)
        {
            return string.Format(DataLayer.GetDataLayer.SQLVariable, rawName);
        }

        /// <summary>
        /// Called at the start of methods that rely on SQL that SQLite does not support here: top-N
        /// deletes and stored procedures.
        /// </summary>
        private void GuardSQLiteUnsupportedMethod()
        {
            if (DatabaseType == DataBaseType.SQLite)
                throw new Exception("Unsupported in SQLite");       
        }

        public T GetUsingStoredProcedure<T>(string procedureName, params DataParameter[] parameters)
        {
            GuardSQLiteUnsupportedMethod();
            // Serializable types are rejected as a guard against collection results. Many ordinary
            // types are serializable too, so they are also refused here.
            if (typeof(T).IsSerializable)
                throw new Exception("Lists and arrays cannot be retrieved using GetUsingStoredProcedure- use GetListUsingStoredProcedure instead");
            dynamic dbObject = new object();
            int retryCount = 1;
            while (true)
            {
                ConnectionShuttle cs = DataLayer.GetDataLayer.GetConnection("BDP:GetUsingStoredProcedure");
                try
                {
                    using (IDataReader reader = DataProvider.Get.GetStoredProcedureReader<T>(cs, null, procedureName, parameters))
                    {
                        // Every row is read, and the last non-null object populated wins.
                        while (reader.Read())
                        {
                            // Alias name used to distinguish column names within procedures, that may return multiple recordsets (AliasName is uses-sourced from the stored procedure)
                            dynamic tmpDbObj = PopulateObjectFromData(typeof(T), reader, procedureName);
                            if (tmpDbObj != null)
                            {
                                dbObject = tmpDbObj;
                            }
                        }
                        reader.Close();
                    }
                    break;
                }
                catch (Exception x)
                {
                    WELROBEXLogging.WELROBEXLog.Exception("Execution failed", MethodBase.GetCurrentMethod().Name, x);
                    if (retryCount >= DataProvider.Get.connectionAttempts) throw;
                    retryCount++;
                }
                finally
                {
                    cs?.Dispose();
                }
            }
            // When no row was read, dbObject is still a plain object, the cast fails, and
            // default(T) is returned.
            try
            {
                return (T)dbObject;
            }
            catch (InvalidCastException)
            {
                return default(T); 
            }
        }


        /// <summary>
        /// Reads every row into a list, opening a fresh connection for each attempt. It retries up
        /// to connectionAttempts times before rethrowing.
        /// </summary>
        public List<T> GetListUsingStoredProcedure<T>(string procedureName, params DataParameter[] parameters)
        {
            GuardSQLiteUnsupportedMethod();
            dynamic workingResults = new List<T>();
            int retryCount = 1;
            while (true)
            {
                using (ConnectionShuttle cs = DataLayer.GetDataLayer.GetConnection("BDP:GetListUsingStoredProcedure"))
                    try
                    {
                        using (IDataReader reader = DataProvider.Get.GetStoredProcedureReader<T>(cs, null, procedureName, parameters))
                        {
                            while (reader.Read())
                            {
                                // Alias name used to distinguish column names within procedures, that may return multiple recordsets (AliasName is uses-sourced from the stored procedure)
                                dynamic tmpDbObj = PopulateObjectFromData(typeof(T), reader, procedureName);
                                if (tmpDbObj != null)
                                {
                                    workingResults.Add(tmpDbObj);
                                }
                            }
                            reader.Close();
                        }
                        break;
                    }
                    catch (Exception x)
                    {
                        WELROBEXLogging.WELROBEXLog.Exception("Execution failed", MethodBase.GetCurrentMethod().Name, x);
                        if (retryCount >= DataProvider.Get.connectionAttempts) throw;
                        retryCount++;
                        workingResults.Clear();
                    }
            }
            return workingResults;
        }

        /// <summary>
        /// Executes a stored procedure with no return value
        /// </summary>
        /// <param name="procedureName">Name of the stored procedure to execute</param>
        /// <param name="parameters">Parameters to send to the stored procedure</param>
        /// <returns>Output parameters from the stored procedure</returns>
        public List<DataParameter> ExecuteStoredProcedure(string procedureName, params DataParameter[] parameters)
        {
            GuardSQLiteUnsupportedMethod();
            var cs = GetConnection("BDL:ExecuteStoredProcedure");
            try
            {
                return DataProvider.Get.ExecuteStoredProcedure(cs, null, procedureName, parameters);
            }
            catch (Exception e)
            {
                // An SqlDateTime overflow is rethrown with the name of the last DateTime parameter
                // whose year is 1 or earlier, or 9999 or later, to point at the offending value.
                // Other exceptions are rethrown as they are.
                if (e.Message.Contains("SqlDateTime overflow"))
                {
                    DataParameter bogusDateParameter = null;
                    foreach (DataParameter parameter in parameters)
                    {
                        object paramValue = parameter.Value;
                        if (paramValue != null && paramValue.GetType() == typeof(DateTime))
                        {
                            var dateValue = (DateTime)paramValue;
                            if (dateValue.Year <= 1 || dateValue.Year >= 9999)
                            {
                                bogusDateParameter = parameter;
                            }
                        }
                    }
                    string bogusParamName = "No details found";
                    if (bogusDateParameter != null)
                    {
                        bogusParamName = bogusDateParameter.Name;
                    }
                    throw new Exception("Invalid DateTime (" + bogusParamName + ") passed to stored procedure");
                }
                throw;
            }
            finally
            {
                cs?.Dispose();
            }
        }
        #endregion
    }
}
