/*
 * Wraps one database connection for ConnectionPool and gives callers a disposable handle to it.
 * PoolConnection records when it was last read and reopens or rebuilds its connection on demand.
 * When disposed, it closes the connection and removes itself from the pool. ConnectionShuttle is
 * what GetConnection returns, and disposing it, explicitly or from its finalizer, hands the
 * PoolConnection back through Return.
 */
using System;
using System.Data;

namespace welrobex.Common.Data
{
    public class PoolConnection : IDisposable
    {
        private ConnectionPool poolRef { get; set; }
        private DateTime lastRefresh { get; set; }
        private long usage { get; set; }
        private IDbConnection connection { get; set; }
        private DateTime _lastUse { get; set; }

        public DateTime LastUse { get { return _lastUse; } }
        public string Reference { get; set; }

        /// <summary>
        /// The last-use time starts at creation, so an unused connection ages toward the pool's
        /// idle limit from then.
        /// </summary>
        public PoolConnection(ConnectionPool pool)
        {
            poolRef = pool;
            connection = DataProvider.Get.GetConnection(poolRef.ConnectionString); 
            _lastUse = DateTime.UtcNow;
        }
        public ConnectionState State
        {
            get { return connection.State; }
        }
        /// <summary>
        /// Reading this property counts as a use and updates LastUse. It reconnects a broken
        /// connection and opens a closed one. Anything that is still not Open throws
        /// ConnectionUseException.
        /// </summary>
        public IDbConnection Connection
        {
            get
            {
                // Set before any reopening, so the pool's idle checks measure the time since this
                // property was last read.
                _lastUse = DateTime.UtcNow; 
                if (connection == null || string.IsNullOrWhiteSpace(connection.ConnectionString))
                {
                    connection = DataProvider.Get.GetConnection(poolRef.ConnectionString);
                }

                switch (connection.State)
                {
                    // Refresh replaces a broken connection with a new one from DataProvider, which
                    // is then opened if it is closed.
                    case ConnectionState.Broken:
                        Refresh();
                        if (connection.State == ConnectionState.Closed)
                            connection.Open();
                        break;
                    case ConnectionState.Closed:
                        connection.Open();
                        break;
                }

                if (connection.State != ConnectionState.Open)
                    throw  new ConnectionUseException();

                return connection;
            }
        }

        public void Return()
        {
            poolRef.ReturnConnection(this);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Closing errors are swallowed so the old connection is still disposed and replaced.
        /// </summary>
        public void Refresh()
        {
            lastRefresh = DateTime.UtcNow;
            try
            {
                connection.Close();
            }
            catch
            {
                // ignored
            }
            connection.Dispose();
            connection = DataProvider.Get.GetConnection(poolRef.ConnectionString);
        }
        /// <summary>
        /// Closing errors are swallowed, and RemoveConnection then drops this object from the
        /// pool's sets; this is how disposals in normalize shrink the pool.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    connection.Close();
                }
                catch
                {
                }
                connection.Dispose();
                poolRef.RemoveConnection(this);
            }
        }
    }

    public class ConnectionShuttle : IDisposable
    {
        private PoolConnection connection { get; set; }

        public ConnectionShuttle(PoolConnection connection)
        {
            this.connection = connection;
        }
        ~ConnectionShuttle()
        {
            this.Dispose();
        }
        public ConnectionState State
        {
            get { return connection.State; }
        }
        public IDbConnection Connection
        {
            get { return connection.Connection; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Goes to ConnectionPool.ReturnConnection: back to the free set when pooling is
                // on, otherwise the connection is disposed.
                connection.Return();
            }
        }
    }
}
