/*
 * Models firmware payloads: a list response under "firmwares" and a details response under
 * "firmware". Both are built on FirmwareDtoBase, and neither the list-item nor the details
 * subclass adds members.
 */
using System.Collections.Generic;

namespace Velsavo.Online.Dtos
{
    using Newtonsoft.Json;

    // LIST ALL FIRMWARES

    public class FirmwaresListResponseDto
    {
        [JsonProperty("firmwares")]
        public List<FirmwareListItemDto> Firmwares { get; set; }
    }

    // GET FIRMWARE

    public class FirmwaresDetailsResponseDto
    {
        [JsonProperty("firmware")]
        public FirmwareDetailsDto Firmware { get; set; }
    }

    // FIRMWARE DTOs

    public class FirmwareDtoBase : CommonIdentifiableObjectDto
    {
        #region Properties

        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// The JSON key is "firmwareUrl" although the property is named Url.
        /// </summary>
        [JsonProperty("firmwareUrl")]
        public string Url { get; set; }

        /// <summary>
        /// BuildVersion and MbusVersion are plain ints, while ReleaseVersion below is a string;
        /// missing int keys read as 0.
        /// </summary>
        [JsonProperty("buildVersion")]
        public int BuildVersion { get; set; }

        [JsonProperty("mbusVersion")]
        public int MbusVersion { get; set; }

        [JsonProperty("active")]
        public bool Active { get; set; }

        [JsonProperty("releaseVersion")]
        public string ReleaseVersion { get; set; }

        #endregion
    }

    public class FirmwareListItemDto : FirmwareDtoBase
    {
    }

    public class FirmwareDetailsDto : FirmwareDtoBase
    {
    }
}
