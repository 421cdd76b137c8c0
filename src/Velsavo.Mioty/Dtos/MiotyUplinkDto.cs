/*
 * One uplink format, whose Id is what ExtractPayload matches a requested uplinkId against.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Velsavo.Mioty.Dtos {
    public class MiotyUplinkDto {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("payload")]
        public List<MiotyPayloadFieldDto> Payload { get; set; }
    }
}
