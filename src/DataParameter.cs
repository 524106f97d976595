/*
 * Holds a name, value and direction for one command parameter; the providers turn it into a driver
 * parameter and return output values in new instances.
 */
using WELROBEXLogging;
using System.Linq.Expressions;

namespace welrobex.Common.Data
{
    /// <summary>
    /// Container for execute parameters
    /// </summary>
    public class DataParameter
    {
        /// <summary>
        /// Input is 0, so it is the direction of any instance whose Direction was not set,
        /// including one built by the table-name constructor.
        /// </summary>
        public enum ParamDirection {
            Input = 0,
            Output = 1,
            InputOutput = 2,
            Return = 3
        }

        public DataParameter()
        {
        }

        public DataParameter(string name, object value, ParamDirection direction = ParamDirection.Input)
        {
            this.Name = name;
            this.Value = value;
            this.Direction = direction;
        }

        public DataParameter(string name, object value, string ParamTableName)
        {
            this.Name = name;
            this.Value = value;
            this.ParamTableName = ParamTableName;
        }

        public string Name { get; set; }
        public object Value { get; set; }

        public string ParamTableName { get; set; }

        public ParamDirection Direction { get; set; }
    }
}
