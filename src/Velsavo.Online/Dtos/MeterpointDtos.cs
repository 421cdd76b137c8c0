/*
 * JSON bodies for the asset endpoints named above each class: the token returned on sign-in, a new
 * asset with its credentials and keys, and an existing asset, which reuses every new-asset field
 * and adds its id. Each JsonProperty gives the snake_case key used on the wire.
 */
namespace Velsavo.Online.Dtos
{
    using Newtonsoft.Json;

    // POST /auth/token
    public class MeterpointAuthTokenDto
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
    }

    // POST /asset
    public class MeterpointNewAssetDto
    {
        [JsonProperty("asset_type")]
        public string AssetType { get; set; }

        [JsonProperty("company_id")]
        public string CompanyId { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("serial_number")]
        public string SerialNumber { get; set; }

        [JsonProperty("credentials")]
        public MeterpointAssetCredentialsDto Credentials { get; set; }

        [JsonProperty("keys")]
        public MeterpointAssetKeyDto[] Keys { get; set; }
    }

    // GET /asset, PUT /asset/{id}
    public class MeterpointExistingAssetDto : MeterpointNewAssetDto
    {
        /// <summary>
        /// The only field added to the inherited ones, so GET and PUT bodies carry an id and POST
        /// bodies do not.
        /// </summary>
        [JsonProperty("asset_id")]
        public string AssetId { get; set; }
    }

    public class MeterpointAssetCredentialsDto
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// A plain bool, so with default serializer settings it is always written, as false when
        /// never set.
        /// </summary>
        [JsonProperty("allow_own_topic_full_access")]
        public bool AllowOwnTopicFullAccess { get; set; }
    }

    public class MeterpointAssetKeyDto
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// The type is fixed to "firmware"; the key text is stored as given, without any check.
        /// </summary>
        public static MeterpointAssetKeyDto CreateFirmwareKey(string key)
        {
            return new MeterpointAssetKeyDto { Type = "firmware", Value = key };
        }
    }
}
