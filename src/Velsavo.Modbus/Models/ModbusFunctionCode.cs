/*
 * Codes 1 to 4 are Modbus read requests; Unknown marks unparsed bytes.
 */
namespace Velsavo.Modbus.Models
{
    public enum ModbusFunctionCode : byte
    {
        Unknown = 0x00,
        ReadCoilStatus = 0x01,
        ReadInputStatus = 0x02,
        ReadHoldingRegisters = 0x03,
        ReadInputRegisters = 0x04
    }
}
