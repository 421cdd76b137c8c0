/*
 * Builds an HTTP Bearer Authorization header value from a token.
 */
namespace Velsavo.Online.Authorizations
{
    public class BearerAuthorization : AbstractAuthorization
    {
        public string Token { get; set; }

        public BearerAuthorization(string token)
        {
            Token = token;
        }

        public override string GetHeaderValue()
        {
            // A null token gives just "Bearer ".
            return "Bearer " + Token;
        }
    }
}
