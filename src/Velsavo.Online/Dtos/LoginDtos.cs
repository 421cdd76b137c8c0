/*
 * Models the login information response, which bundles the current user, tenant and application
 * info as three nested objects. The user object embeds a full SupplierDto, so it carries the same
 * supplier fields as purchase order details.
 */
namespace Velsavo.Online.Dtos
{
    using Newtonsoft.Json;

    // LOGIN INFORMATION GET

    public class LoginInformationGetResponseDto
    {
        [JsonProperty("user")]
        public UserLoginInfoDto User { get; set; }

        [JsonProperty("tenant")]
        public TenantLoginInfoDto Tenant { get; set; }

        [JsonProperty("applicationInfo")]
        public ApplicationInfoLoginInfoDto ApplicationInfo { get; set; }
    }

    // LOGIN DTOs

    public class UserLoginInfoDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("surname")]
        public string Surname { get; set; }

        /// <summary>
        /// The JSON key "userName" maps to Username, which has a lowercase n.
        /// </summary>
        [JsonProperty("userName")]
        public string Username { get; set; }

        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty("profilePictureId")]
        public string ProfilePictureId { get; set; }

        /// <summary>
        /// Nested supplier record; stays null when the response has no "supplier" key.
        /// </summary>
        [JsonProperty("supplier")]
        public SupplierDto Supplier { get; set; }
    }

    public class TenantLoginInfoDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("tenancyName")]
        public string TenancyName { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Dates here arrive as raw strings and are not parsed.
        /// </summary>
        [JsonProperty("creationDate")]
        public string CreationDate { get; set; }
    }

    public class ApplicationInfoLoginInfoDto
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("releaseDate")]
        public string ReleaseDate { get; set; }
    }
}
