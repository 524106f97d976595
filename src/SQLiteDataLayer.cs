/*
 * Supplies SQLite-specific SQL text to the shared data layer, with bracket field quoting,
 * last_insert_rowid for identities, || concatenation and its own context handling. Because SQLite
 * has no session variables, the context value is kept in a temporary CONTEXT table, which the
 * clear statement drops.
 */
using System.Linq;
using System.Data.SQLite;


namespace welrobex.Common.Data
{
    public class SQLiteDataLayer : MainDataLayer
    {
        public SQLiteDataLayer(IConnectionDetails connectionDetails = null) : base(connectionDetails) { DatabaseType = DataBaseType.SQLite; }

        public override string StandardSelectSQL
        {
            get { return "SELECT {1} FROM {0} {2};"; }
        }

        public override string StandardTopSQL
        {
            get { return "SELECT {1} FROM {0} {2} LIMIT {3}"; }
        }

        public override string StandardDeleteTopSQL
        {
            get { return "DELETE FROM {0} {1} LIMIT {2}"; }
        }

        public override string StandardPagingSQL
        {
            get { return "SELECT {1} FROM {0} {2} ORDER BY {3} LIMIT {4} OFFSET {5} "; }
        }

        protected override string StandardIdentitySQL
        {
            // last_insert_rowid reports the rowid of the most recent insert on this connection, so
            // it must run on the insert's connection.
            get { return "SELECT last_insert_rowid();"; }
        }

        public override string SQLFieldName
        {
            // SQLite accepts square brackets as identifier quotes, so a column named order becomes
            // [order].
            get { return "[{0}]"; }
        }

        public override string SQLVariable
        {
            get { return "@{0}"; }
        }

        public override string IfNull(string columnName, string value)
        {
            return string.Format("ifnull({0}, {1})", columnName, value);
        }

        /// <summary>
        /// The parts are joined with SQLite's || operator. An empty array gives an empty string.
        /// </summary>
        public override string ConCat(params string[] ConCatUs)
        {
            return string.Join(" || ", ConCatUs);
        }

        public override string ContextSQL(object param)
        {
            if (param == null)
            {
                // temp_store = 2 keeps temporary tables in memory; IF NOT EXISTS lets the script
                // run repeatedly on one connection, and the value comes in through the
                // @dataLayerContext parameter.
                if (Context != null)
                {
                    return "PRAGMA temp_store = 2;" +
                        "CREATE TEMP TABLE IF NOT EXISTS CONTEXT (Name TEXT PRIMARY KEY);" +
                        "INSERT OR REPLACE INTO CONTEXT (Name) VALUES (@dataLayerContext);";
                }
                else return string.Empty;
            }

            return "PRAGMA temp_store = 2;" +
                "CREATE TEMP TABLE IF NOT EXISTS CONTEXT (Name TEXT PRIMARY KEY);" +
                "INSERT OR REPLACE INTO CONTEXT (Name) VALUES (@dataLayerContext);";
        }

        public override string ContextSQLClear(object param)
        {
            // Returns empty only when param and Context are both null; otherwise the temp table is
            // dropped, which removes the stored value.
            if (param == null && Context == null)
            {
                return string.Empty;
            }

            return "PRAGMA temp_store = 2;" +
                "DROP TABLE IF EXISTS CONTEXT;";
        }
    }
}
