/*
 * Decoding rule for one named component: Size is used as a bit count, Type must be bool, uint or
 * ulong, and Function is an optional NCalc formula.
 */
using Newtonsoft.Json;

namespace Velsavo.Mioty.Dtos {
    public class MiotyComponentDto {
        [JsonProperty("size")]
        public int Size { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("func")]
        public string Function { get; set; }

        [JsonProperty("unit")]
        public string Unit { get; set; }

        [JsonProperty("littleEndian")]
        public bool LittleEndian { get; set; }
    }
}
