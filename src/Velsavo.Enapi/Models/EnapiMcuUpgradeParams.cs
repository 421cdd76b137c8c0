/*
 * Holds hardware model, hardware version, 16-bit firmware version and firmware URL for one MCU
 * upgrade.
 */
namespace Velsavo.Enapi.Models
{
	public class EnapiMcuUpgradeParams
	{
		public byte HardwareModel { get; set; }
		public byte HardwareVersion { get; set; }
		public ushort FirmwareVersion { get; set; }
		public string FirmwareUrl { get; set; }
	}
}
