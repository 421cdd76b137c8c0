/*
 * Declares where data comes from (Unknown, Wireless or Wired) and the default Modbus master serial
 * settings: 9600 baud (code 0xBD), one stop bit and no parity.
 */
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi
{
	public enum EnapiDataSource
	{
		Unknown,
		Wireless,
		Wired
	}

	public static class Enapi
	{
		public const EnapiModbusMasterSettingBaudrate DEFAULT_BAUDRATE = EnapiModbusMasterSettingBaudrate.Baudrate9k6;
		public const EnapiModbusMasterSettingStopbits DEFAULT_STOPBITS = EnapiModbusMasterSettingStopbits.Stopbits1;
		public const EnapiModbusMasterSettingParity DEFAULT_PARITY = EnapiModbusMasterSettingParity.ParityNone;
	}
}
