/*
 * JSON shape of one address type inside an address template, mapping its type number, name and
 * mask from camelCase keys.
 */
using Newtonsoft.Json;

namespace Velsavo.Online.Dtos
{
    public class AddressTemplateAddressTypeDto
    {
        [JsonProperty("type")]
        public int Type { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("mask")]
        public string Mask { get; set; }
    }
}
