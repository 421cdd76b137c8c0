/*
 * Models a project record whose owner arrives as a nested CedaloProjectOwnerDto object under
 * "owner"; every other field, Role included, is a plain string.
 */
namespace Velsavo.Online.Dtos
{
    using Newtonsoft.Json;

    public class CedaloProjectDto
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("role")]
        public string Role { get; set; }

        [JsonProperty("owner")]
        public CedaloProjectOwnerDto Owner { get; set; }
    }
}
