/*
 * Authorisation failure exception carrying its fixed message from the Strings resource.
 */
namespace welrobex.Common.Data
{
    public class AuthorisationFailureException : System.Exception
    {
        public AuthorisationFailureException()
            : base(Strings.AuthorisationFailureMessage)
        {
        }
    }
}
