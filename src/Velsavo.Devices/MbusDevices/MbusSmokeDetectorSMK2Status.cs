/*
 * Single-bit flags of a 32-bit smoke detector status word, grouped by byte. Bits 7, 13 to 15 and
 * those above 23 are left unnamed. MbusSmokeDetectorSMK2.HasStatus tests these flags.
 */
namespace Velsavo.Devices.MbusDevices
{
    public enum MbusSmokeDetectorSMK2Status : uint
    {
        DeviceDismounted = 1 << 0,
        LowBattery = 1 << 1,
        HwSwError = 1 << 2,
        SmokeSensorFault = 1 << 3,
        SounderFaultDisabled = 1 << 4,
        ObsracleDetectionDisabled = 1 << 5,
        SmokeEntriesBlockedDetectionDisabled = 1 << 6,

        SounderFault = 1 << 8,
        ObstacleDetection = 1 << 9,
        SmokeEntriesBlocked = 1 << 10,
        SmokeAlarm = 1 << 11,
        Active = 1 << 12,

        BatteryLowSmoke = 1 << 16,
        BatteryLowRadio = 1 << 17,
        ManualTestPerformed = 1 << 18,
        NoConnectionToSmoke = 1 << 19,
        CleanMe = 1 << 20,
        LowSensitivity = 1 << 21,
        EndOfLife = 1 << 22,
        SilenceMode = 1 << 23,
    }
}
