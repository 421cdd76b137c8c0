/*
 * Adds a JSON "index" integer to the members inherited from CommonIdentifiableObjectDto; a missing
 * key gives 0.
 */
using Velsavo.Online.Dtos;
using Newtonsoft.Json;

namespace Velsavo.Online.Dtos
{
    public class ConfigurationTemplateSettingParentDto : CommonIdentifiableObjectDto
    {
        [JsonProperty("index")]
        public int index { get; set; }
    }
}
