/*
 * Builds an HTTP Basic Authorization header value from a user and a password.
 */
using System;
using System.Text;

namespace Velsavo.Online.Authorizations
{
    public class BasicAuthorization : AbstractAuthorization
    {
        public string User { get; set; }
        public string Password { get; set; }

        public BasicAuthorization(string user, string password)
        {
            User = user;
            Password = password;
        }

        public override string GetHeaderValue()
        {
            // A null user or password joins as empty text, so both null gives ":" before UTF-8 and
            // Base64 encoding.
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes((User ?? string.Empty) + ":" + Password));
        }
    }
}
