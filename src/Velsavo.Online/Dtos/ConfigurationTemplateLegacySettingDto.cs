/*
 * Same JSON shape as ConfigurationTemplateSettingDto, except that type and endianness arrive as
 * strings rather than integers. Offset and length are integers in both.
 */
using Newtonsoft.Json;

namespace Velsavo.Online.Dtos
{
    public class ConfigurationTemplateLegacySettingDto : CommonIdentifiableObjectDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; } 

        [JsonProperty("endianness")]
        public string Endianness { get; set; } 

        [JsonProperty("offset")]
        public int Offset { get; set; }

        [JsonProperty("length")]
        public int Length { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("parent")]
        public ConfigurationTemplateSettingParentDto Parent { get; set; }
    }
}
