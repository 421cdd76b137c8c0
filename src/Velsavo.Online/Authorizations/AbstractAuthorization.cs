/*
 * Base for the value placed in an HTTP Authorization header.
 */
namespace Velsavo.Online.Authorizations
{
    public abstract class AbstractAuthorization
    {
        public abstract string GetHeaderValue();
    }
}
