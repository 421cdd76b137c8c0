/*
 * JSON shape of a configuration template: the preprogram and program command lines, the fuse and
 * lockbit strings, the EEPROM size, and a list of settings that each carry their own offset and
 * length.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Velsavo.Online.Dtos
{
    public class ConfigurationTemplateDto : CommonIdentifiableObjectDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("preprogramCommandline")]
        public string PreprogramCommandline { get; set; }

        [JsonProperty("programCommandline")]
        public string ProgramCommandline { get; set; }

        [JsonProperty("fuses")]
        public string Fuses { get; set; }

        [JsonProperty("lockbits")]
        public string Lockbits { get; set; }

        /// <summary>
        /// A plain int, so it is 0 when the JSON omits the key.
        /// </summary>
        [JsonProperty("eepromSizeInBytes")]
        public int EepromSizeInBytes { get; set; }

        [JsonProperty("settings")]
        public List<ConfigurationTemplateSettingDto> Settings { get; set; }
    }
}
