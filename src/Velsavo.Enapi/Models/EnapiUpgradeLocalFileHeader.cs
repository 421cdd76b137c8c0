/*
 * Holds hardware model, hardware version and 16-bit firmware version for a local upgrade file.
 */
namespace Velsavo.Enapi.Models
{
	public class EnapiUpgradeLocalFileHeader
	{
		public byte HardwareModel { get; set; }
		public byte HardwareVersion { get; set; }
		public ushort FirmwareVersion { get; set; }
	}
}
