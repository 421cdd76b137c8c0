/*
 * JSON shape of one allocated address, carrying the address type's number, name and mask alongside
 * the value as both text and a number.
 */
using Newtonsoft.Json;

namespace Velsavo.Online.Dtos
{
    public class AllocatedAddressDto
    {
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("addressType")]
        public int AddressType { get; set; }

        [JsonProperty("addressTypeName")]
        public string AddressTypeName { get; set; }

        [JsonProperty("addressTypeMask")]
        public string AddressTypeMask { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// Declared as long, so numeric values beyond the int range deserialize without overflow.
        /// </summary>
        [JsonProperty("numericValue")]
        public long NumericValue { get; set; }
    }
}
