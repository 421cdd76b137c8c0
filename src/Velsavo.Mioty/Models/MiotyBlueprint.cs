/*
 * Decoded blueprint holding the meta and version strings plus one field list per converted uplink,
 * which ExtractPayload selects by UplinkId.
 */
namespace Velsavo.Mioty.Models {
    public class MiotyBlueprint {
        public string Name { get; set; }
        public string TypeEui { get; set; }
        public string Article { get; set; }
        public string Vendor { get; set; }
        public string Version { get; set; }
        public string HardwareVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public MiotyBlueprintPayload[] Payloads { get; set; }
    }
}
