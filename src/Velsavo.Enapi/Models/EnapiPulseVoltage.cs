/*
 * Holds an enable flag and a 16-bit voltage in millis.
 */
namespace Velsavo.Enapi.Models
{
	public class EnapiPulseVoltage
	{
		public bool Enabled { get; set; }
		public ushort VoltageInMillis { get; set; }
	}
}
