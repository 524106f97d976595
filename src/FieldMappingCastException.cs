/*
 * Cast failure exception using a generic Strings message unless the caller supplies its own.
 */
namespace welrobex.Common.Data
{
    public class FieldMappingCastException : System.Exception
    {
        public FieldMappingCastException()
            : base(Strings.FailedToCastExceptionMessageGeneric)
        {
        }

        public FieldMappingCastException(string Message)
            : base (Message)
        {
        }
    }
}
