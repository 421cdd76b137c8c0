/*
 * Newtonsoft.Json shape of a blueprint document, which MiotyHelper.BuildBlueprintFromJson
 * deserializes and flattens into a MiotyBlueprint.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Velsavo.Mioty.Dtos {
    public class MiotyBlueprintDto {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("typeEui")]
        public string TypeEui { get; set; }

        [JsonProperty("meta")]
        public MiotyBlueprintMetaDto Meta { get; set; }

        [JsonProperty("uplink")]
        public List<MiotyUplinkDto> Uplinks { get; set; }

        /// <summary>
        /// Keyed by component name, and each uplink payload entry looks up its decoding rule here
        /// by that key.
        /// </summary>
        [JsonProperty("component")]
        public Dictionary<string, MiotyComponentDto> Components { get; set; }
    }
}
