/*
 * Gives each session its own data layer, chosen from the DatabaseType app setting, instead of the
 * shared instance that DataLayer.GetDataLayer returns. The session's context lives on that data
 * layer, so Context reads and writes go straight through to it.
 */
using System.Configuration;

namespace welrobex.Common.Data
{
    /// <summary>
    /// A datalayer session is a means of holding a sessions context so we know if we've saved/updated things in this context
    /// </summary>
    public class DataLayerSession
    {
        public DataLayerSession()
        {
            // The setting is upper-cased and a missing one becomes empty, so "mysql" selects
            // MySQLDataLayer, and any unrecognised or missing value falls through to
            // TSQLDataLayer; null connection details are passed in every case.
            switch((ConfigurationManager.AppSettings[@"DatabaseType"] ?? "").ToUpper())
            {
                case (@"MYSQL"):
                    this.DataLayer = new MySQLDataLayer(null);
                    break;
                case (@"TSQL"):
                    this.DataLayer = new TSQLDataLayer(null);
                    break;
                case (@"SQLITE"):
                    this.DataLayer = new SQLiteDataLayer(null);
                    break;
                default:
                    // Default to TSql
                    this.DataLayer = new TSQLDataLayer(null);
                    break;
            }
        }

        public DataLayerSession(object sessionInfo)
        {
            switch ((ConfigurationManager.AppSettings[@"DatabaseType"] ?? "").ToUpper())
            {
                case (@"MYSQL"):
                    this.DataLayer = new MySQLDataLayer(null);
                    break;
                case (@"TSQL"):
                    this.DataLayer = new TSQLDataLayer(null);
                    break;
                case (@"SQLITE"):
                    this.DataLayer = new SQLiteDataLayer(null);
                    break;
                default:
                    // Default to TSql
                    this.DataLayer = new TSQLDataLayer(null);
                    break;
            }
            // Context is set after the switch so it lands on whichever layer was chosen.
            this.DataLayer.Context = sessionInfo;
        }

        #region Properties
        public object Context {
            get
            {
                return this.DataLayer.Context;
            }
            set
            {
                this.DataLayer.Context = value;
            }
        }

        /// <summary>
        /// Public and writable; Context dereferences it, so replacing it with null makes Context
        /// throw.
        /// </summary>
        public MainDataLayer DataLayer = null;
        #endregion Properties
    }
}
