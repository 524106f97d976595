using System;
using System.Data.Common;
using System.Configuration;
using WELROBEXLogging;

namespace welrobex.Common.Data
{
    /// <summary>
    /// A singleton class to help us access information about which client type we should be using.
    /// </summary>
    public class DataProvider
    {
        public static BaseDataProvider Get
        {
            get
            {
                // A new provider is built on every access, so provider state such as
                // connectionAttempts is not kept between calls.
                switch ((ConfigurationManager.AppSettings[@"DatabaseType"] ?? "").ToUpper())
                {
                    case ("MYSQL"):
                        return new MySQLProvider();
                    case ("TSQL"):
                        return new TSQLProvider();
                    case ("SQLITE"):
                        return new SQLiteProvider();
                    default:
                        // Default to TSQL
                        return new TSQLProvider();
                };
            }
        }
    }
}
