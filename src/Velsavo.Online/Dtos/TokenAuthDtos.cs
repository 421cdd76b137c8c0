/*
 * Models token authentication. The request body sends a user name or email plus a password, and
 * the response returns an access token, its lifetime in seconds and the user id.
 */
namespace Velsavo.Online.Dtos
{
    using Newtonsoft.Json;

    // TOKEN AUTH

    public class TokenAuthAuthenticateDto
    {
        [JsonProperty(PropertyName = "userNameOrEmailAddress")]
        public string UserNameOrEmailAddress { get; set; }

        [JsonProperty(PropertyName = "password")]
        public string Password { get; set; }
    }

    public class TokenAuthResponseDto
    {
        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Lifetime as a count of seconds; a missing key reads as 0.
        /// </summary>
        [JsonProperty("expireInSeconds")]
        public int ExpireInSeconds { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }
    }
}
