/*
 * Supplies the T-SQL text templates and helper strings that get formatted into statements for SQL
 * Server, and marks itself as the TSql database type.
 */
namespace welrobex.Common.Data
{
    public class TSQLDataLayer : MainDataLayer
    {
        public  TSQLDataLayer(IConnectionDetails connectionDetails = null) : base(connectionDetails)
        {
            this.DatabaseType = Data.DataBaseType.TSql;
        }

        public override string StandardSelectSQL
        {
            get
            {
                //0 - Table Name
                //1 - Fields to retrieve
                //2 - Where clause
                return "SELECT {1} FROM {0} {2};";
            }
        }

        public override string StandardTopSQL
        {
            get
            {
                // {3} sits inside TOP(), limiting how many rows come back; the other slots match
                // the select template.
                return "SELECT TOP({3}) {1} FROM {0} {2}";
            }
        }

        public override string StandardPagingSQL
        {
            get
            {
                // T-SQL requires ORDER BY for OFFSET/FETCH, so {3} must be non-empty; with {5}=40
                // and {4}=20, rows 41 to 60 are returned.
                return "SELECT {1} FROM {0} {2} ORDER BY {3} OFFSET {5} ROWS FETCH NEXT {4} ROWS ONLY ";
            }
        }

        public override string StandardDeleteTopSQL
        {
            get
            {
                // Slots differ from the select templates: {1} is the where clause and {2} the row
                // limit.
                return "DELETE TOP({2}) FROM {0} {1} ";
            }
        }

        protected override string StandardIdentitySQL
        {
            get
            {
                // SCOPE_IDENTITY returns the identity generated in this batch's own scope, so an
                // insert trigger's identity does not change the value returned.
                return "SELECT SCOPE_IDENTITY();";
            }
        }

        public override string SQLFieldName
        {
            // Brackets quote names, so a field called Order becomes [Order] and does not clash
            // with the keyword.
            get { return "[{0}]"; }
        }

        public override string SQLVariable
        {
            get { return "@{0}"; }
        }

        public override string IfNull(string columnName, string value)
        {
            return string.Format("isnull({0}, {1})", columnName, value);
        }

        public override string ConCat( params string[] ConCatUs)
        {
            string StringToReturn = "";
            // Joins with the T-SQL + operator: ("a", "b", "c") gives "a + b + c", and an empty
            // array gives an empty string.
            for (int i = 0; i < ConCatUs.Length; i++)
            {
                StringToReturn += ConCatUs[i];

                if (i < ConCatUs.Length - 1) {
                    StringToReturn += " + ";
                }
            }
            return StringToReturn;
        }

        public override string ContextSQL(object param)
        {
            if (param == null)
                if (Context != null) {
                    // The script reads @dataLayerContext, so the command must carry that
                    // parameter; it is emitted when either param or Context is non-null.
                    return "declare @CI varbinary(128) = cast(@dataLayerContext as varbinary(128)); set CONTEXT_INFO @CI; set @CI = NULL; ";
                }
                else
                {
                    return "";
                }
            else
                return "declare @CI varbinary(128) = cast(@dataLayerContext as varbinary(128)); set CONTEXT_INFO @CI; set @CI = NULL; ";
        }

        public override string ContextSQLClear(object param)
        {
            // Resets CONTEXT_INFO under the same condition that ContextSQL set it.
            if ((param == null) && (this.Context == null))
                return string.Empty;
            else
                return "set CONTEXT_INFO 0;";
        }
    }
}
