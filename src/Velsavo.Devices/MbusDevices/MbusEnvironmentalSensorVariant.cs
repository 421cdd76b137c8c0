/*
 * Byte-backed list of sensor variants, with zero meaning unknown.
 */
namespace Velsavo.Devices.MbusDevices
{
    public enum MbusEnvironmentalSensorVariant : byte
    {
        Unknown = 0,
        Qc = 1,
        Qr = 2,
        Qrc = 3
    }
}
