/*
 * Defines the settings a database connection carries: a connection string, which of three engines
 * it targets (T-SQL, MySQL or SQLite), pool sizing, connection attempt and timeout limits, and a
 * pooling switch.
 */
namespace welrobex.Common.Data
{
    using System;

    public enum DataBaseType
    {
        TSql,
        MySql,
        SQLite
    }

    public interface IConnectionDetails
    {
        String ConnectionString { get; set; }

        DataBaseType DatabaseType { get; set; }

        int PoolCap { get; set; }

        int PoolMin { get; set; }

        int PoolOptimal { get; set; }

        int PoolConnectionAttempts { get; set; }

        int PoolConnectionAttemptTimeOut { get; set; }

        int PoolConnectionIdleTimeOut { get; set; }

        bool EnablePooling { get; set; }
    }
}
