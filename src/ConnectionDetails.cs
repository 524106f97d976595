/*
 * Holds the connection string, database type and pool settings that ConnectionPool reads once in
 * its constructor. An instance can copy another IConnectionDetails, take only a connection string
 * (with or without a type), or take every value explicitly. The string-only and string-plus-type
 * constructors fill in the same pool defaults.
 */
namespace welrobex.Common.Data
{
    public class ConnectionDetails : IConnectionDetails
    {
        /// <summary>
        /// Copies each of the nine values, so later changes to the source do not reach this
        /// instance.
        /// </summary>
        public ConnectionDetails(IConnectionDetails original)
        {
            ConnectionString = original.ConnectionString;
            DatabaseType = original.DatabaseType;
            PoolCap = original.PoolCap;
            PoolMin = original.PoolMin;
            PoolOptimal = original.PoolOptimal;
            PoolConnectionAttempts = original.PoolConnectionAttempts;
            PoolConnectionAttemptTimeOut = original.PoolConnectionAttemptTimeOut;
            PoolConnectionIdleTimeOut = original.PoolConnectionIdleTimeOut;
            EnablePooling = original.EnablePooling;
        }

        /// <summary>
        /// Defaults are TSql, a cap, minimum and optimal depth of 4, two connection attempts, a 3
        /// ms wait between attempts, a 60 second idle limit and pooling off; ConnectionPool still
        /// builds four connections at construction with these values.
        /// </summary>
        public ConnectionDetails(string connectionString)
        {
            ConnectionString = connectionString;
            DatabaseType = DataBaseType.TSql;
            PoolCap = 4;
            PoolMin = 4;
            PoolOptimal = 4;
            PoolConnectionAttempts = 2;
            PoolConnectionAttemptTimeOut = 3;
            PoolConnectionIdleTimeOut = 60;
            EnablePooling = false;
        }

        public ConnectionDetails(string connectionString, DataBaseType dbType)
        {
            ConnectionString = connectionString;
            DatabaseType = dbType;
            PoolCap = 4;
            PoolMin = 4;
            PoolOptimal = 4;
            PoolConnectionAttempts = 2;
            PoolConnectionAttemptTimeOut = 3;
            PoolConnectionIdleTimeOut = 60;
            EnablePooling = false;
        }

        public ConnectionDetails(string connectionString, DataBaseType dbType, int poolCap, int poolMin, int poolOptimal, int poolConnectionAttempts, int poolConnectionAttemptTimeout, int poolConnectionIdleTimeout, bool enablePooling)
        {
            ConnectionString = connectionString;
            DatabaseType = dbType;
            PoolCap = poolCap;
            PoolMin = poolMin;
            PoolOptimal = poolOptimal;
            PoolConnectionAttempts = poolConnectionAttempts;
            PoolConnectionAttemptTimeOut = poolConnectionAttemptTimeout;
            PoolConnectionIdleTimeOut = poolConnectionIdleTimeout;
            EnablePooling = enablePooling;
        }

        public string ConnectionString { get; set; }
        public DataBaseType DatabaseType { get; set; }
        public int PoolCap { get; set; }
        public int PoolMin { get; set; }
        public int PoolOptimal { get; set; }
        public int PoolConnectionAttempts { get; set; }
        /// <summary>
        /// ConnectionPool uses PoolConnectionAttemptTimeOut as a Thread.Sleep length in
        /// milliseconds and PoolConnectionIdleTimeOut as seconds since last use.
        /// </summary>
        public int PoolConnectionAttemptTimeOut { get; set; }
        public int PoolConnectionIdleTimeOut { get; set; }
        public bool EnablePooling { get; set; }
    }
}
