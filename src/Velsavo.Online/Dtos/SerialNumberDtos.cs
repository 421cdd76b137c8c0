/*
 * Models a response that returns a single serial number string under "serialNumber".
 */
namespace Velsavo.Online.Dtos
{
    using Newtonsoft.Json;

    public class SerialNumberResponseDto
    {
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }
    }
}
