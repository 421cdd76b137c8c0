/*
 * Maps the JSON key "connectionname" onto ConnectionName for one entry of
 * CedaloClientDto.Connections.
 */
using Newtonsoft.Json;

namespace  Velsavo.Online.Dtos
{
    public  class CedaloClientConnectionDto
    {
        [JsonProperty("connectionname")]
        public string ConnectionName { get; set; }
    }
}
