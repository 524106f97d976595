/*
 * Keeps a capped pool of PoolConnection objects for one connection string, tracked in three sets:
 * pool holds every live connection, freeConnections the idle ones and usingConnections those
 * handed out. GetConnection moves a connection from free to using and wraps it in a
 * ConnectionShuttle. Disposing the shuttle calls ReturnConnection, which moves it back, and
 * disposing a PoolConnection calls RemoveConnection to drop it from all three sets. Each take and
 * return starts normalize on a new thread to discard stale connections and move the free count
 * toward the minimum or optimal depth. The freeConnections lock also guards pool, and with pooling
 * off each request gets a new connection that is disposed on return.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Data.Common;

namespace welrobex.Common.Data
{
    public class ConnectionPool
    {
        
        private readonly IConnectionDetails _connectionDetails;


        /// <summary>
        /// Serialises normalize runs, which are each started on their own thread, so two runs never
        /// trim or refill at once.
        /// </summary>
        private object normaliseLock = new object();

        /// <summary>
        /// Settings come from the given details, or from app settings when details is null.
        /// </summary>
        public ConnectionPool(IConnectionDetails connectionDetails)
        {
            _connectionDetails = connectionDetails;

            if (_connectionDetails != null)
            {
                hardCap = _connectionDetails.PoolCap;
                minPoolDepth = _connectionDetails.PoolMin;
                optimalPoolDepth = _connectionDetails.PoolOptimal;
                connectionAttempts = _connectionDetails.PoolConnectionAttempts;
                connectionTimeOut = _connectionDetails.PoolConnectionAttemptTimeOut;
                connectionIdleTimeOut = _connectionDetails.PoolConnectionIdleTimeOut;
                EnablePooling = _connectionDetails.EnablePooling;
            }
            else
                SetPropertiesFromConfig();
            
            pool = new HashSet<PoolConnection> ();
            usingConnections = new HashSet<PoolConnection>();
            freeConnections = new HashSet<PoolConnection>();

            // Fills the pool to the optimal depth whether or not pooling is enabled;
            // addConnections adds nothing if that depth exceeds the cap.
            addConnections(optimalPoolDepth);

        }

        private int minPoolDepth { get; set; }
        private int optimalPoolDepth { get; set; }
        private int hardCap { get; set; }
        private int connectionAttempts { get; set; }
        private int connectionTimeOut { get; set; }
        private int connectionIdleTimeOut { get; set; }
        private HashSet<PoolConnection> pool { get; set; }
        private HashSet<PoolConnection> usingConnections { get; set; }
        private HashSet<PoolConnection> freeConnections { get; set; }
        public int PoolSize { get { return pool.Count; } }
        public int PoolUsingSize { get { return usingConnections.Count; } }
        public int PoolFreeSize { get { return freeConnections.Count; } }


        private bool EnablePooling { get; set; }

        public string ConnectionString { get { return _connectionDetails == null ? "" : _connectionDetails.ConnectionString; } }

        /// <summary>
        /// The reference is stored on the taken connection and shown by ReadOut.
        /// </summary>
        public ConnectionShuttle GetConnection(string reference)
        {
            PoolConnection connection = null;
            if (EnablePooling)
            {
                // Runs in the background, so the free set may be trimmed or refilled while this
                // call is searching it.
                new Thread(normalize).Start();
                lock (freeConnections)
                {
                    // Only free connections used within the idle limit qualify; if there are none,
                    // FirstOrDefault yields null and Remove(null) changes nothing.
                    connection = freeConnections.FirstOrDefault(x => (DateTime.UtcNow - x.LastUse).TotalSeconds < connectionIdleTimeOut);
                    freeConnections.Remove(connection);
                }

                // connectionAttempts counts the first try too: with 5 attempts and a 100 ms
                // timeout there are up to four more tries, about 400 ms of sleeping, before the
                // exception.
                int current = 1;
                while (connection == null && current < connectionAttempts)
                {
                    Thread.Sleep(connectionTimeOut);
                    lock (freeConnections)
                    {
                        connection = freeConnections.FirstOrDefault(x => (DateTime.UtcNow - x.LastUse).TotalSeconds < connectionIdleTimeOut);
                        freeConnections.Remove(connection);
                    }
                    current++;
                }

                if (connection == null)
                    throw  new FreeConnectionPoolEmptyException();

                if (connection != null)
                {
                    connection.Reference = reference;
                    lock (usingConnections)
                    {
                        usingConnections.Add(connection);
                    }
                }
            }
            else
            {
                // Unpooled connections are not added to any set, and ReturnConnection disposes
                // them.
                connection = new PoolConnection(this);
            }
            return new ConnectionShuttle(connection);
        }
        
        public void ReturnAllConnections()
        {
            // The list is copied first, under the set's lock, because ReturnConnection removes
            // items from usingConnections during the loop.
            List<PoolConnection> connections;
            lock (usingConnections)
            {
                connections = usingConnections.ToList();
            }
            foreach (PoolConnection connection in connections)
            {
                this.ReturnConnection(connection);
            }
        }

        /// <summary>
        /// Reached from ConnectionShuttle.Dispose through PoolConnection.Return.
        /// </summary>
        public void ReturnConnection(PoolConnection connection)
        {
            if (EnablePooling)
            {
                lock (usingConnections)
                {
                    usingConnections.Remove(connection);
                }
                lock (freeConnections)
                {
                    freeConnections.Add(connection);
                }
                // The normalize run that follows can dispose this same connection if free
                // connections now exceed the optimal depth.
                new Thread(normalize).Start();
            }
            else
            {
                connection.Dispose();
            }
        }
        /// <summary>
        /// Returns one line per pooled connection with its state, whether it is in use, its last
        /// use time and its reference.
        /// </summary>
        public string[] ReadOut()
        {
            List<string> text = new List<string>();
            List<PoolConnection> tempPool;
            // The pool set is changed under the freeConnections lock, so it is copied under it.
            lock (freeConnections)
            {
                tempPool = pool.ToList();
            }
            foreach (PoolConnection connection in tempPool)
            {
                text.Add(string.Format("Connection: {0}, Curently: {1}, LastUse: {2}, Connection Ref: {3}", connection.State.ToString(), usingConnections.Contains(connection) ? "Using" : "Free ", connection.LastUse, connection.Reference));
            }
            return text.ToArray();
        }
        /// <summary>
        /// Called from PoolConnection.Dispose, so any disposed connection leaves all three sets;
        /// removing an absent connection does nothing.
        /// </summary>
        public void RemoveConnection(PoolConnection connection)
        {
            lock (usingConnections)
            {
                usingConnections.Remove(connection);
            }
            lock (freeConnections)
            {
                freeConnections.Remove(connection);
                pool.Remove(connection);
            }
        }
        
        /// <summary>
        /// A missing or empty key keeps the default below, while a non-numeric value makes
        /// int.Parse throw out of the constructor. Pooling is on only for a value that lowercases
        /// to true.
        /// </summary>
        private void SetPropertiesFromConfig()
        {
            int minPoolDepth = 1;
            int optimalPoolDepth = 1;
            int hardCap = 1;
            int connectionAttempts = 5;
            int connectionTimeOut = 100;
            int connectionIdleTimeOut = 60;
            bool enablePooling = false;

            string minPool, optimalPool, capPool, attempts, idle, timeout, enable;
            minPool = ConfigurationManager.AppSettings["PoolMin"];
            optimalPool = ConfigurationManager.AppSettings["PoolOptimal"];
            capPool = ConfigurationManager.AppSettings["PoolCap"];
            attempts = ConfigurationManager.AppSettings["PoolConnectionAttempts"];
            timeout = ConfigurationManager.AppSettings["PoolConnectionAttemptTimeOut"];
            idle = ConfigurationManager.AppSettings["PoolConnectionIdleTimeOut"];
            enable = ConfigurationManager.AppSettings["EnablePooling"];

            minPoolDepth = !string.IsNullOrEmpty(minPool) ? int.Parse(minPool) : minPoolDepth;
            optimalPoolDepth = !string.IsNullOrEmpty(optimalPool) ? int.Parse(optimalPool) : optimalPoolDepth;
            hardCap = !string.IsNullOrEmpty(capPool) ? int.Parse(capPool) : hardCap;
            connectionAttempts = !string.IsNullOrEmpty(attempts) ? int.Parse(attempts) : connectionAttempts;
            connectionTimeOut = !string.IsNullOrEmpty(timeout) ? int.Parse(timeout) : connectionTimeOut;
            connectionIdleTimeOut = !string.IsNullOrEmpty(idle) ? int.Parse(idle) : connectionIdleTimeOut;
            enablePooling = !string.IsNullOrEmpty(enable) && enable.ToLower() == "true";

            this.hardCap = hardCap;
            this.minPoolDepth = minPoolDepth;
            this.optimalPoolDepth = optimalPoolDepth;
            this.connectionAttempts = connectionAttempts;
            this.connectionTimeOut = connectionTimeOut;
            this.connectionIdleTimeOut = connectionIdleTimeOut;
            this.EnablePooling = enablePooling;
        }

        /// <summary>
        /// First disposes free connections idle past the limit, then either tops the free set up to
        /// the minimum or trims it toward the optimal depth, never both in one run.
        /// </summary>
        private void normalize()
        {
            lock (normaliseLock)
            {
                lock (freeConnections)
                {
                    if (freeConnections.Any(x => (DateTime.UtcNow - x.LastUse).TotalSeconds > connectionIdleTimeOut))
                    {
                        var connections =
                            freeConnections.Where(x => (DateTime.UtcNow - x.LastUse).TotalSeconds > connectionIdleTimeOut)
                                .ToList();
                        foreach (PoolConnection connection in connections)
                        {
                            // Dispose removes the connection from the free set and the pool
                            // through RemoveConnection, which is why a copied list is iterated
                            // here.
                            connection.Dispose();
                        }
                    }
                }
                // Refills only if adding the shortfall keeps the pool within the cap: with min 4,
                // free 1, pool 3 and cap 4, 3 + 3 exceeds 4, so nothing is added.
                if (freeConnections.Count < minPoolDepth && !(pool.Count + (minPoolDepth - freeConnections.Count) > hardCap))
                {
                    addConnections(minPoolDepth-freeConnections.Count);
                }
                else if (pool.Count > optimalPoolDepth && !(freeConnections.Count - optimalPoolDepth < minPoolDepth))
                {
                    // Trims when the pool is above optimal and the free set would still keep the
                    // minimum: with optimal 2, min 1, pool 5 and free 4, 4 - 2 = 2 is at least 1,
                    // so the two least recently used free connections are disposed.
                    lock (freeConnections)
                    {
                        IEnumerable<PoolConnection> closeConnections =
                            freeConnections.OrderBy(itm => itm.LastUse)
                                .Take(freeConnections.Count - optimalPoolDepth);
                        foreach (PoolConnection connection in closeConnections)
                        {
                            connection.Dispose();
                        }
                    }
                }
            }
        }

        private void addConnections(int value)
        {
            // All or nothing: if the request would take the pool past hardCap, no connection is
            // added at all.
            if (!(pool.Count + value > hardCap))
            {
                for (int i = 0; i < value; i++)
                {
                    lock (freeConnections)
                    {
                        PoolConnection connection = new PoolConnection(this);
                        pool.Add(connection);
                        freeConnections.Add(connection);
                    }
                }
            }
        }
    }
}
