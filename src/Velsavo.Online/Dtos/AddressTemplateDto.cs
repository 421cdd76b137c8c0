/*
 * JSON shape of an address template, holding its id from the shared base, a name, an active flag
 * and the address types it defines.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Velsavo.Online.Dtos
{
    public class AddressTemplateDto : CommonIdentifiableObjectDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        /// <summary>
        /// A missing "addressTypes" key leaves this list null rather than empty.
        /// </summary>
        [JsonProperty("addressTypes")]
        public List<AddressTemplateAddressTypeDto> AddressTypes { get; set; }
    }
}
