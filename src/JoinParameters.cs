/*
 * Holds the table names, key columns, join kind, optional alias and optional extra criteria for
 * one SQL join, and renders them as a JOIN clause through the JoinStatement property. The values
 * are fixed at construction, since every property is private, and each table, key and alias name
 * passes through MainDataLayer.GetFieldName when the clause is built.
 */
namespace welrobex.Common.Data
{
    public class JoinParameters
    {
        /// <summary>
        /// The overloads are told apart by argument order: those taking Alias place it before
        /// JoinMethod, so five strings and a JoinType mean an alias, while four strings, a JoinType
        /// and a string mean criteria.
        /// </summary>
        public JoinParameters(string TableName, string TableFK, string JoinTableName, string JoinTableFK, JoinType JoinMethod)
        {
            this.TableName = TableName;
            this.TableFK = TableFK;
            this.JoinTableName = JoinTableName;
            this.JoinTableFK = JoinTableFK;
            this.JoinMethod = JoinMethod;
            this.Criteria = null;
        }

        public JoinParameters(string TableName, string TableFK, string JoinTableName, string JoinTableFK, JoinType JoinMethod, string Criteria)
        {
            this.TableName = TableName;
            this.TableFK = TableFK;
            this.JoinTableName = JoinTableName;
            this.JoinTableFK = JoinTableFK;
            this.JoinMethod = JoinMethod;
            this.Criteria = Criteria;
        }

        public JoinParameters(string TableName, string TableFK, string JoinTableName, string JoinTableFK, string Alias, JoinType JoinMethod)
        {
            this.TableName = TableName;
            this.TableFK = TableFK;
            this.JoinTableName = JoinTableName;
            this.JoinTableFK = JoinTableFK;
            this.JoinMethod = JoinMethod;
            this.Criteria = Criteria;
            this.Alias = Alias;
        }

        public JoinParameters(string TableName, string TableFK, string JoinTableName, string JoinTableFK, string Alias, JoinType JoinMethod, string Criteria)
        {
            this.TableName = TableName;
            this.TableFK = TableFK;
            this.JoinTableName = JoinTableName;
            this.JoinTableFK = JoinTableFK;
            this.JoinMethod = JoinMethod;
            this.Criteria = Criteria;
            this.Alias = Alias;
        }

        /// <summary>
        /// TableName and TableFK form the right side of the ON condition, the table already in the
        /// query; JoinTableName and JoinTableFK form the left side, the table being joined.
        /// </summary>
        private string TableName { get; set; }

        private string TableFK { get; set; }

        private string JoinTableName { get; set; }

        private string JoinTableFK { get; set; }

        private string Alias { get; set; }

        private JoinType JoinMethod { get; set; }

        private string Criteria { get; set; }

        /// <summary>
        /// Example: LEFT, Orders.CustomerId = Customers.Id gives " LEFT JOIN [Orders] ON
        /// [Orders].[CustomerId] = [Customers].[Id]", with quoting taken from GetFieldName. An Alias
        /// names the joined table ("JOIN [Orders] AS [o] ON [o].[CustomerId] = ..."), and Criteria
        /// follows the ON condition.
        /// </summary>
        public string JoinStatement
        {
            get
            {
                // There are three shapes: no criteria and no alias; criteria without an alias,
                // appended as is after the condition; or an alias, which then replaces the joined
                // table's name in the ON condition.
                if (string.IsNullOrEmpty(Criteria) && string.IsNullOrEmpty(Alias))
                    return string.Format(" {0} JOIN {1} ON {1}.{2} = {3}.{4}", JoinMethod.ToString(), MainDataLayer.GetFieldName(JoinTableName), MainDataLayer.GetFieldName(JoinTableFK), MainDataLayer.GetFieldName(TableName), MainDataLayer.GetFieldName(TableFK));
                else if (string.IsNullOrEmpty(Alias))
                    return string.Format(" {0} JOIN {1} ON {1}.{2} = {3}.{4} {5}", JoinMethod.ToString(), MainDataLayer.GetFieldName(JoinTableName), MainDataLayer.GetFieldName(JoinTableFK), MainDataLayer.GetFieldName(TableName), MainDataLayer.GetFieldName(TableFK), Criteria);
                // This is reached whenever Alias is set, even with empty Criteria, in which case
                // the clause ends with a trailing space.
                return string.Format(" {0} JOIN {1} AS {6} ON {6}.{2} = {3}.{4} {5}", JoinMethod.ToString(), MainDataLayer.GetFieldName(JoinTableName), MainDataLayer.GetFieldName(JoinTableFK), MainDataLayer.GetFieldName(TableName), MainDataLayer.GetFieldName(TableFK), Criteria, MainDataLayer.GetFieldName(Alias));
            }
        }

        /// <summary>
        /// The member names are written into the SQL text through ToString, so each one must be a
        /// valid join keyword.
        /// </summary>
        public enum JoinType
        {
            LEFT,
            RIGHT,
            INNER
        }
    }
}// namespace
