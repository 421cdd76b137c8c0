/*
 * Models a project's owner; unlike the snake_case keys elsewhere, the id key here is camelCase
 * "userId".
 */
namespace Velsavo.Online.Dtos
{
    using Newtonsoft.Json;

    public class CedaloProjectOwnerDto
    {
        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
