/*
 * Models blueprint payloads: a list response under "miotyblueprints" and a details response under
 * "miotyblueprint", both all-lowercase keys, built on one base type of string fields. Neither
 * subclass adds members, so list items and details share the same shape.
 */
using System;
using System.Collections.Generic;

namespace Velsavo.Online.Dtos
{
    using Newtonsoft.Json;

    // LIST MIOTY BLUEPRINT

    public class MiotyBlueprintsListResponseDto
    {
        [JsonProperty("miotyblueprints")]
        public List<MiotyBlueprintListItemDto> MiotyBlueprints { get; set; }
    }

    // GET MIOTY BLUEPRINT

    public class MiotyBlueprintDetailsResponseDto
    {
        [JsonProperty("miotyblueprint")]
        public MiotyBlueprintDto MiotyBlueprint { get; set; }
    }

    // MIOTY BLUEPRINT DTOs

    public class MiotyBlueprintDtoBase : CommonIdentifiableObjectDto
    {
        /// <summary>
        /// Kept as a string, so no format check is applied to it on deserialization.
        /// </summary>
        [JsonProperty("eui")]
        public string Eui { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("articleNumber")]
        public string ArticleNumber { get; set; }

        [JsonProperty("vendor")]
        public string Vendor { get; set; }

        /// <summary>
        /// Version, FirmwareVersion and HardwareVersion are strings here, unlike the nullable int
        /// Version on DeviceDtoBase.
        /// </summary>
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("firmwareVersion")]
        public string FirmwareVersion { get; set; }

        [JsonProperty("hardwareVersion")]
        public string HardwareVersion { get; set; }
    }

    public class MiotyBlueprintListItemDto : MiotyBlueprintDtoBase
    {
    }

    public class MiotyBlueprintDto : MiotyBlueprintDtoBase
    {

    }
}
