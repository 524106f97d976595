/*
 * Configuration error exception, built with no message or with a caller-supplied one.
 */
using System;

namespace welrobex.Common.Data
{
    public class ConfigurationException : Exception
    {
        public ConfigurationException()
        {
        }

        public ConfigurationException(string Message)
            : base(Message)
        {
        }
    }
}
