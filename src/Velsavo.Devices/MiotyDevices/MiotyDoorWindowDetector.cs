/*
 * Holds a decoded Mioty door/window detector message and validates it. Validation passes only if
 * the magnet alarm is off now but was raised within the last 24 hours. At least one opening must
 * be counted, operation years must be zero and battery voltage at least 3.0 V. Neither sabotage
 * flag may be set.
 */
namespace Velsavo.Devices.MiotyDevices
{
    public class MiotyDoorWindowDetector : MiotyDeviceBase
    {
        public uint TotalNbrOfOpenings { get; set; }

        public bool InternalMagnetAlarm { get; set; }

        public bool InternalMagnetAlarmLast24h { get; set; }

        public ushort OperationYears { get; set; }

        public double BatteryVoltage { get; set; }

        public bool SabotageDetectedInternal { get; set; }

        public bool SabotageDetectedExternal { get; set; }

        public MiotyDoorWindowDetector()
        {
        }

        /// <summary>
        /// Checks run in the order written and stop at the first failure, with one log line.
        /// Example: alarm off, last-24h true and 0 openings logs "No openings detected" and never
        /// reaches the battery check.
        /// </summary>
        public override bool Validate()
        {
            var result = false;
            if (InternalMagnetAlarm != false)
            {
                AddLog($"Internal magnet alarm is not false. Measured: {InternalMagnetAlarm}, expected: False");
            }
            else if (InternalMagnetAlarmLast24h != true)
            {
                AddLog($"Internal magnet alarm last 24 hours is not true. Measured: {InternalMagnetAlarmLast24h}, expected: True");
            }
            else if (TotalNbrOfOpenings == 0)
            {
                AddLog($"No openings detected. Measured: {TotalNbrOfOpenings}, expected: > 0");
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
            else if (SabotageDetectedInternal != false)
            {
                AddLog($"Sabotage detected internally. Measured: {SabotageDetectedInternal}, expected: False");
            }
            else if (SabotageDetectedExternal != false)
            {
                AddLog($"Sabotage detected externally. Measured: {SabotageDetectedExternal}, expected: False");
            }
            else
            {
                result = true;
            }

            return result;
        }
    }
}
