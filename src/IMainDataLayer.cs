/*
 * Declares the contract for a data layer that maps attributed C# classes onto tables through
 * reflection, plus a small save, archive and delete contract for business objects. Most reads and
 * writes come as pairs of generic and Type-based overloads; in MainDataLayer these pairs share the
 * same SQL-building helpers. Optional ConnectionShuttle and IDbTransaction arguments let a caller
 * run several calls on one connection or transaction, and when they are null the implementation
 * gets its own connection. The pool properties expose the connection pool's counters for
 * monitoring.
 */
namespace welrobex.Common.Data
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Reflection;

    /// <summary>
    /// The SQL template properties are filled through positional string.Format placeholders; for
    /// example, StandardCountSQL takes the tables in {0}, the counted expression in {1} and the
    /// where clause in {2}.
    /// </summary>
    public interface IMainDataLayer
    {
        int PoolFreeSize { get; }
        /// <summary>
        /// In MainDataLayer the pool is healthy only when PoolSize equals PoolFreeSize plus
        /// PoolUsingSize; for example, 10 retained with 3 used and 6 free gives false.
        /// </summary>
        bool PoolIsHealthy { get; }

        string[] PoolReadOut { get; }

        int PoolSize { get; }

        /// <summary>
        /// Formats each count as three digits, e.g. "Retaining 010 Connections, Used:003,
        /// Free:007.", and appends "Issue!" when PoolIsHealthy is false.
        /// </summary>
        string PoolStatus { get; }

        int PoolUsingSize { get; }

        /// <summary>
        /// SQLFieldName and SQLVariable are one-placeholder format strings that quote a table or
        /// column name and build a parameter name for the current SQL dialect.
        /// </summary>
        string SQLFieldName { get; }

        string SQLVariable { get; }

        string StandardCountSQL { get; }

        string StandardDeleteTopSQL { get; }

        string StandardDistinctSQL { get; }

        /// <summary>
        /// Takes tables, selections, where, order by, record count and offset in positions 0 to 5;
        /// the count and offset strings are inserted into the SQL text unchanged.
        /// </summary>
        string StandardPagingSQL { get; }

        string StandardSelectSQL { get; }

        string StandardTopSQL { get; }

        T[] AddItemToArray<T>(T extraItem, T[] array);

        /// <summary>
        /// Sets the member marked with ArchiveFlag to 1 for a Boolean member and to 'Y' otherwise,
        /// matching the row on the non-writable identity member. It throws DataException when the
        /// identity or the flag is missing.
        /// </summary>
        bool ArchiveObject(object objectToArchive, string tableName = null, object filterParam = null);

        string ConCat(params string[] ConCatUs);

        string ContextSQL(object param);

        string ContextSQLClear(object param);

        /// <summary>
        /// In MainDataLayer each delete runs the DELETE followed by "SELECT 1" and returns true
        /// when that scalar is above zero.
        /// </summary>
        bool DeleteObject(object objectToDelete, object filterParam = null);

        bool DeleteObject(System.Type type, ConnectionShuttle connection = null, IDbTransaction transaction = null, string tableName = null, string criteria = null, object filterParam = null, params DataParameter[] parameters);

        bool DeleteObject<T>(ConnectionShuttle connection = null, IDbTransaction transaction = null, string tableName = null, string criteria = null, object filterParam = null, params DataParameter[] parameters);

        bool DeleteTop<T>(int amountOfRows, string tableName, string criteria, ConnectionShuttle connection = null, IDbTransaction transaction = null, params DataParameter[] parameters) where T : class, new();

        bool DeleteTopJoin<T>(int amountOfRows, List<JoinParameters> joins = null, string criteria = null, ConnectionShuttle connection = null, IDbTransaction transaction = null, string tableName = null, object filterParam = null, params DataParameter[] parameters) where T : class, new();

        void ExecuteRawQuery(string query, params DataParameter[] parameters);

        List<DataParameter> ExecuteStoredProcedure(string procedureName, params DataParameter[] parameters);

        /// <summary>
        /// Returns null instead of throwing when the pool raises FreeConnectionPoolEmptyException;
        /// that exception is logged first.
        /// </summary>
        ConnectionShuttle GetConnection(string reference);

        int GetCount(System.Type type, string criteria = null, ConnectionShuttle connection = null, params DataParameter[] parameters);

        int GetCount<T>(string tableName = null, string criteria = null, ConnectionShuttle connection = null, params DataParameter[] parameters) where T : class, new();

        int GetCountJoin<T>(string tableName, List<JoinParameters> joins, string criteria = null, ConnectionShuttle connection = null, object filterParam = null, params DataParameter[] parameters) where T : class, new();

        /// <summary>
        /// Key fields are members that carry both a TableUniqueKeyAttribute and a
        /// DataMappingAttribute; when an object has none, MainDataLayer throws "Could not get key
        /// fields".
        /// </summary>
        List<KeyFieldProperty> GetKeyFieldProperties(object sourceObject);

        List<KeyFieldProperty> GetKeyFieldProperties(MemberInfo[] memberInfo, object sourceObject = null);

        List<T> GetListUsingStoredProcedure<T>(string procedureName, params DataParameter[] parameters);

        /// <summary>
        /// When instanceId is set and no parameters are passed, the first key field becomes the
        /// only filter; any passed parameters take precedence and instanceId is then ignored.
        /// Returns null when no row matches.
        /// </summary>
        object GetObject(System.Type type, int? instanceId = null, ConnectionShuttle connection = null, string tableName = null, string criteria = null, object filterParam = null, params DataParameter[] parameters);

        T GetObject<T>(int? instanceId = null, ConnectionShuttle connection = null, string tableName = null, string criteria = null, object filterParam = null, params DataParameter[] parameters) where T : class, new();

        object GetObjectJoin(System.Type type, ConnectionShuttle connection = null, string tableName = null, List<JoinParameters> joins = null, string criteria = null, object filterParam = null, params DataParameter[] parameters);

        T GetObjectJoin<T>(ConnectionShuttle connection = null, string tableName = null, List<JoinParameters> joins = null, string criteria = null, object filterParam = null, params DataParameter[] parameters) where T : class, new();

        List<object> GetObjectList(System.Type type, ConnectionShuttle connection = null, string tableName = null, string criteria = null, params DataParameter[] parameters);

        List<T> GetObjectList<T>(ConnectionShuttle connection = null, string tableName = null, string criteria = null, object filterParam = null, params DataParameter[] parameters) where T : class, new();

        List<T> GetObjectListFromSQL<T>(ConnectionShuttle connection = null, string SQLQuery = null, object filterParam = null, params DataParameter[] parameters) where T : class, new();

        List<object> GetObjectListJoin(System.Type type, List<JoinParameters> joins, ConnectionShuttle connection = null, string tableName = null, string criteria = null, object filterParam = null, params DataParameter[] parameters);

        List<T> GetObjectListJoin<T>(ConnectionShuttle connection = null, string tableName = null, string criteria = null, List<JoinParameters> joins = null, object filterParam = null, params DataParameter[] parameters) where T : class, new();

        List<object> GetObjectListPartial(System.Type type, List<string> memberNames, ConnectionShuttle connection = null, string criteria = null, object filterParam = null, params DataParameter[] parameters);

        List<T> GetObjectListPartial<T>(List<string> memberNames, ConnectionShuttle connection = null, string criteria = null, object filterParam = null, params DataParameter[] parameters) where T : class, new();

        object GetObjectMember(string memberName, System.Type type = null, int? instanceId = null, ConnectionShuttle connection = null, string tableName = null, string criteria = null, object filterParam = null, params DataParameter[] parameters);

        object GetObjectMember<T>(string memberName, int? instanceId = null, ConnectionShuttle connection = null, string tableName = null, string criteria = null, object filterParam = null, params DataParameter[] parameters) where T : class, new();

        List<object> GetObjectMemberList(string memberName, System.Type type = null, int? instanceId = null, ConnectionShuttle connection = null, string tableName = null, string criteria = null, object filterParam = null, params DataParameter[] parameters);

        List<object> GetObjectMemberList<T>(string memberName, int? instanceId = null, ConnectionShuttle connection = null, string tableName = null, string criteria = null, object filterParam = null, params DataParameter[] parameters);

        List<T> GetPagingObjectList<T>(string orderby, string reccount, string offset, ConnectionShuttle connection = null, string tableName = null, string criteria = null, object filterParam = null, params DataParameter[] parameters) where T : class, new();

        List<T> GetPagingObjectListJoin<T>(string orderby, string reccount, string offset, ConnectionShuttle connection = null, string tableName = null, string criteria = null, List<JoinParameters> joins = null, object filterParam = null, params DataParameter[] parameters) where T : class, new();

        /// <summary>
        /// amountOfRows is formatted into the fourth placeholder of StandardTopSQL, and a semicolon
        /// is appended before the query runs.
        /// </summary>
        List<T> GetTop<T>(int amountOfRows, string tableName, string criteria, ConnectionShuttle connection = null, params DataParameter[] parameters) where T : class, new();
        List<T> GetTopJoin<T>(int amountOfRows, List<JoinParameters> joins = null, string criteria = null, ConnectionShuttle connection = null, string tableName = null, object filterParam = null, params DataParameter[] parameters) where T : class, new();

        List<T> GetUsingRawQuery<T>(string query, params DataParameter[] parameters);

        /// <summary>
        /// Throws when T is serializable. When several rows come back, the last row read is
        /// returned; when no row is read, the cast fails and default(T) is returned.
        /// </summary>
        T GetUsingStoredProcedure<T>(string procedureName, params DataParameter[] parameters);

        string IfNull(string columnName, string value);

        /// <summary>
        /// Returns the object's key fields unchanged when any key is writable. Otherwise it returns
        /// one key field holding the scalar from the insert; StandardIdentitySQL is appended only
        /// when exactly one key exists.
        /// </summary>
        List<KeyFieldProperty> InsertObject(ConnectionShuttle connection = null, IDbTransaction transaction = null, object objectToSave = null, string tableName = null, object filterParam = null);

        object SaveKeyFields<T>(List<KeyFieldProperty> keyFields, object sourceObject);

        /// <summary>
        /// Tries an insert first and falls back to an update after any exception, so an insert
        /// failure for another reason also leads to an update attempt.
        /// </summary>
        List<KeyFieldProperty> SaveObject(object objectToUpdate, ConnectionShuttle connection = null, IDbTransaction transaction = null, string tableName = null, object filterParam = null);

        /// <summary>
        /// Batches all statements into one command. An object whose key parses to an integer above
        /// zero gets an UPDATE, and any other object gets an INSERT; parameter names carry the
        /// 1-based list position, e.g. Name1 and Name2.
        /// </summary>
        void SaveObjectList(System.Type type, ConnectionShuttle connection, IDbTransaction transaction, List<object> objectsToSave, object filterParam = null);

        void SaveObjectList<T>(List<T> objectsToSave, ConnectionShuttle connection = null, IDbTransaction transaction = null, object filterParam = null) where T : class, new();

        List<KeyFieldProperty> UpdateObject(object objectToUpdate, ConnectionShuttle connection = null, IDbTransaction transaction = null, string tableName = null);

        /// <summary>
        /// Appends updateTo to the parameters, uses its name as the SET variable, and returns the
        /// affected row count.
        /// </summary>
        int UpdateObjectMember(System.Type type, DataParameter updateTo, ConnectionShuttle connection = null, IDbTransaction transaction = null, string memberName = null, string criteria = null, object filterParam = null, params DataParameter[] parameters);

        int UpdateObjectMember<T>(DataParameter updateTo, ConnectionShuttle connection = null, IDbTransaction transaction = null, string memberName = null, string criteria = null, params DataParameter[] parameters) where T : class, new();
    }

    public interface IBaseObject<T> where T : class, new()
    {
        void Archive();

        void Delete();

        T Save(ConnectionShuttle connection = null, IDbTransaction transaction = null);
    }
}
