/*
 * Pool exceptions: one for no free connection after every attempt, one for a connection that will
 * not open.
 */
using System;

namespace welrobex.Common.Data
{
    public class FreeConnectionPoolEmptyException : Exception
    {
        public FreeConnectionPoolEmptyException()
        {
        }
    }

    public class ConnectionUseException : Exception
    {
        public ConnectionUseException()
        {
            
        }
    }
}
