/*
 * One uplink payload entry, naming a field and the component key that defines how it is decoded.
 */
using Newtonsoft.Json;

namespace Velsavo.Mioty.Dtos {
    public class MiotyPayloadFieldDto {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("component")]
        public string Component { get; set; }
    }
}
