/*
 * Descriptive data from the blueprint's "meta" object; BuildBlueprintFromJson copies these five
 * strings onto MiotyBlueprint unchanged, and a missing meta object makes it return null.
 */
using Newtonsoft.Json;

namespace Velsavo.Mioty.Dtos {
    public class MiotyBlueprintMetaDto {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("article")]
        public string Article { get; set; }

        [JsonProperty("vendor")]
        public string Vendor { get; set; }

        [JsonProperty("hardwareVersion")]
        public string HardwareVersion { get; set; }

        [JsonProperty("firmwareVersion")]
        public string FirmwareVersion { get; set; }
    }
}
