/*
 * Holds a decoded Mioty dry contact message for two ports and validates it. The setters are
 * internal, so only code in the same assembly can fill the properties.
 */
namespace Velsavo.Devices.MiotyDevices
{
    public class MiotyDryContactSensor : MiotyDeviceBase
    {
        public uint TotalNbrOfOpeningsPort0 { get; internal set; }

        public uint TotalNbrOfOpeningsPort1 { get; internal set; }

        public bool CurrentlyAlarmOnPort0 { get; internal set; }

        public bool AlarmOnPort0Last24h { get; internal set; }

        public bool CurrentlyAlarmOnPort1 { get; internal set; }

        public bool AlarmOnPort1Last24h { get; internal set; }

        public ushort OperationYears { get; internal set; }

        public double BatteryVoltage { get; internal set; }

        /// <summary>
        /// Each port needs a nonzero openings count, no alarm now and an alarm within the last 24
        /// hours. Then operation years must be zero and battery voltage at least 3.0 V. Both
        /// counters are checked before any alarm flag. With port 1 at 0 openings, only the
        /// TotalNbrOfOpeningsPort1 message is logged, even if port 0's alarms are also wrong.
        /// </summary>
        public override bool Validate()
        {
            var result = false;
            if (TotalNbrOfOpeningsPort0 == 0)
            {
                AddLog($"TotalNbrOfOpeningsPort0 is 0. Measured: {TotalNbrOfOpeningsPort0}, expected: > 0");
            }
            else if (TotalNbrOfOpeningsPort1 == 0)
            {
                AddLog($"TotalNbrOfOpeningsPort1 is 0. Measured: {TotalNbrOfOpeningsPort1}, expected: > 0");
            }
            else if (CurrentlyAlarmOnPort0 != false)
            {
                AddLog($"CurrentlyAlarmOnPort0 is not false. Measured: {CurrentlyAlarmOnPort0}, expected: False");
            }
            else if (AlarmOnPort0Last24h != true)
            {
                AddLog($"AlarmOnPort0Last24h is not true. Measured: {AlarmOnPort0Last24h}, expected: True");
            }
            else if (CurrentlyAlarmOnPort1 != false)
            {
                AddLog($"CurrentlyAlarmOnPort1 is not false. Measured: {CurrentlyAlarmOnPort1}, expected: False");
            }
            else if (AlarmOnPort1Last24h != true)
            {
                AddLog($"AlarmOnPort1Last24h is not true. Measured: {AlarmOnPort1Last24h}, expected: True");
            }
            else if (OperationYears != 0)
            {
                AddLog($"Operation years is not zero. Measured: {OperationYears} years, expected: 0 years");
            }
            else if (BatteryVoltage < 3.0)
            {
                // 3.0 V itself passes; 2.99 V fails.
                AddLog($"Battery voltage is too low. Measured: {BatteryVoltage:0.##} V, expected: >= 3.0 V");
            }
            else
            {
                result = true;
            }

            return result;
        }
    }
}
