/*
 * Supplies MySQL-specific SQL text to the shared data layer: format templates for select, limited
 * select, limited delete and paging, backtick field quoting, @-prefixed variables, ifnull and
 * CONCAT helpers, and statements that copy or clear a session context variable. The templates hold
 * positional placeholders, so callers must fill them in the order their slots expect.
 */
using System.Linq;
using MySql.Data.MySqlClient;

namespace welrobex.Common.Data
{
    public class MySQLDataLayer : MainDataLayer
    {
        public MySQLDataLayer(IConnectionDetails connectionDetails = null) : base(connectionDetails) { DatabaseType = DataBaseType.MySql; }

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
            // {4} is the row count and {5} the number of rows skipped, so page 3 with 20 rows per
            // page needs 20 and 40.
            get { return "SELECT {1} FROM {0} {2} ORDER BY {3} LIMIT {4} OFFSET {5} "; }
        }

        protected override string StandardIdentitySQL
        {
            // MySQL keeps LAST_INSERT_ID per connection, so this must run on the same connection
            // as the insert.
            get { return "SELECT LAST_INSERT_ID();"; }
        }

        public override string SQLFieldName
        {
            get { return "`{0}`"; }
        }

        public override string SQLVariable
        {
            get { return "@{0}"; }
        }

        public override string IfNull(string columnName, string value)
        {
            return string.Format("ifnull({0}, {1})", columnName, value);
        }

        public override string ConCat(params string[] ConCatUs)
        {
            return string.Format("CONCAT({0})", string.Join(", ", ConCatUs));
        }

        public override string ContextSQL(object param)
        {
            // The copy statement is returned when either param or Context is set; an empty string
            // comes back only when both are null.
            if (param == null)
            {
                if(Context != null)
                {
                    return "set @dataLayerContextInfo := @dataLayerContext;";
                }
                else return string.Empty;
            }

            return "set @dataLayerContextInfo := @dataLayerContext;";
        }

        public override string ContextSQLClear(object param)
        {
            if (param == null && Context == null)
            {
                return string.Empty;
            }

            return "set @dataLayerContextInfo = NULL;";
        }
    }
}
