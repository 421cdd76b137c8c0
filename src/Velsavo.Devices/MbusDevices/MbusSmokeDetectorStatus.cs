/*
 * Flags of a 16-bit smoke detector status mask, in which bits 0x01 and 0x80 are unnamed.
 */
using Velsavo.Mbus.Models;
using System;

namespace Velsavo.Devices.MbusDevices
{
    public enum MbusSmokeDetectorStatus : UInt16
    {
        LowBattery = 0x02,
        Alarm = 0x04,
        ManualTest = 0x08,
        Malfunction = 0x10,
        SensorHwError = 0x20,
        SensorConnError = 0x40,
        SensorEol = 0x100
    }
}
