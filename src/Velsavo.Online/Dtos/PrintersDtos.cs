/*
 * Models the printer list response under "printers", whose entries add a name and a description to
 * the inherited identifiable members.
 */
namespace Velsavo.Online.Dtos
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    // PRINTERS DTOs

    public class PrintersGetResponseDto
    {
        [JsonProperty("printers")]
        public List<PrinterDto> Printers { get; set; }
    }

    public class PrinterDto : CommonIdentifiableObjectDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
