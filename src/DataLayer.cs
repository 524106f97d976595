using WELROBEXLogging;
using System;
using System.Data.Common;
using System.Configuration;
using System.Linq.Expressions;
using System.Linq;

namespace welrobex.Common.Data
{
    /// <summary>
    /// Singleton for the DataLayer to access.
    /// This singleton will change behaviour depending on what is set for the CurrentDatabaseManager.
    /// </summary>
    public static class DataLayer
    {
        [Obsolete("Deprecated- use GetDataLayer instead")]
        public static BaseDataLayer Get
        {
            get
            {
                // The lazy creation is locked, so concurrent first calls share one instance.
                lock (syncRoot)
                {
                    if(_oldInstance == null)
                    {
                        _oldInstance = new BaseDataLayer(null);
                    }
                    return _oldInstance;
                }
            }
        }

        private static MainDataLayer _instance = null;
        private static BaseDataLayer _oldInstance = null;
        static object syncRoot = new object();

        /// <summary>
        /// Set the connection details to use for subsequent instances of the data layer
        /// This allows us to use a single data layer instance of multiple databases or even to create a new data laer per request
        /// </summary>
        private static IConnectionDetails _connectionDetails = null; //only here to tansport the instance from the setter to the getter 
        public static IConnectionDetails ConnectionDetails
        {
            // Reading consumes one-shot connection details, so only the next data layer created
            // uses them and later ones revert to configuration.
            private get
            {
                lock (syncRoot)
                {
                    if (_connectionDetails != null)
                    {
                        //If we're creating an instance using this then the next instance will revert to default (i.e. normal usage)
                        var retVal = new ConnectionDetails(_connectionDetails);
                        _connectionDetails = null;
                        return retVal;
                    }
                    else
                        return _connectionDetails;
                }
            }
            set {
                lock (syncRoot)
                {
                    _connectionDetails = value;
                }
            }
        }

        public static MainDataLayer GetDataLayer
        {
            get
            {
                lock (syncRoot)
                {
                    // Read once, since the getter clears the stored value.
                    IConnectionDetails connectionDetails = ConnectionDetails;
                    // Setting ConnectionDetails replaces the shared instance for all later callers,
                    // not just the next one.
                    if(_instance != null && connectionDetails == null)
                    {
                        //We have an existing instance so return this
                        return _instance;
                    }
                    else
                    {
                        //We need to create a new instance which will be based on the existing connection details or we'll create a default detais object instance
                        //Either way we'll use these details as the datalayers connection details
                        switch((connectionDetails != null ? connectionDetails.DatabaseType.ToString().ToUpper() : (ConfigurationManager.AppSettings[@"DatabaseType"] ?? "").ToUpper()))
                        {
                            case (@"MYSQL"):
                                _instance = new MySQLDataLayer(connectionDetails);
                                break;
                            case (@"TSQL"):
                                _instance = new TSQLDataLayer(connectionDetails);
                                break;
                            case (@"SQLITE"):
                                _instance = new SQLiteDataLayer(connectionDetails);
                                break;
                            default:
                                // Default to TSql
                                _instance = new TSQLDataLayer(connectionDetails);
                                break;
                        }
                        return _instance;
                    }
                }
            }
        }
    }
}
