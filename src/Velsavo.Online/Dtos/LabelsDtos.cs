/*
 * Models label printing. Requests ask for a device label from one serial number or a package label
 * from an array of serial numbers, each with an optional printer id. Responses return one LabelDto
 * under "label" or an array under "labels".
 */
namespace Velsavo.Online.Dtos
{
    using Newtonsoft.Json;

    // POST DEVICE LABEL

    public class LabelsPostDeviceLabelDto
    {
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Nullable, so leaving it unset sends "printerId": null under Newtonsoft's default null
        /// handling.
        /// </summary>
        [JsonProperty("printerId")]
        public int? PrinterId { get; set; }
    }

    // POST DEVICE LABEL RESPONSE

    public class LabelsPostDeviceLabelResponseDto
    {
        [JsonProperty("label")]
        public LabelDto Label { get; set; }
    }

    // POST DEVICE LABELS RESPONSE

    public class LabelsPostDeviceLabelsResponseDto
    {
        [JsonProperty("labels")]
        public LabelDto[] Labels { get; set; }
    }

    // POST PACKAGE LABEL

    public class LabelsPostPackageLabelDto
    {
        [JsonProperty("serialNumbers")]
        public string[] SerialNumbers { get; set; }

        [JsonProperty("printerId")]
        public int? PrinterId { get; set; }
    }

    // POST PACKAGE LABEL RESPONSE

    public class LabelsPostPackageLabelResponseDto
    {
        [JsonProperty("label")]
        public LabelDto Label { get; set; }
    }

    // POST PACKAGE LABELS RESPONSE

    public class LabelsPostPackageLabelsResponseDto
    {
        [JsonProperty("labels")]
        public LabelDto[] Labels { get; set; }
    }

    // LABEL DTOs

    public class LabelDto
    {
        /// <summary>
        /// Label content as a single string; its format is not interpreted here.
        /// </summary>
        [JsonProperty("body")]
        public string Body { get; set; }
    }
}
