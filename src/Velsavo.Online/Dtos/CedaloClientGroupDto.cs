/*
 * Maps one entry of CedaloClientDto.Groups, read from the lowercase "groupname" key.
 */
using Newtonsoft.Json;

namespace  Velsavo.Online.Dtos
{
    public class CedaloClientGroupDto
    {
        [JsonProperty("groupname")]
        public string Groupname { get; set; }
    }
}
