/*
 * Holds a decoded Mioty leakage detector message and validates it. The setters are internal to the
 * assembly.
 */
namespace Velsavo.Devices.MiotyDevices
{
    public class MiotyLeakageDetector : MiotyDeviceBase
    {
        public bool LeakageDetectedNowPort1 { get; internal set; }

        public bool LeakageDetectedNowPort2 { get; internal set; }

        public ushort OperationYears { get; internal set; }

        public double BatteryVoltage { get; internal set; }

        public bool DeviceNotActivated { get; internal set; }

        public MiotyLeakageDetector()
        {
        }

        /// <summary>
        /// Passes only when leakage is reported on at least one port, DeviceNotActivated is true,
        /// operation years is zero and battery voltage is at least 3.0 V. Example: port 1 false and
        /// port 2 true passes the first check. Both false logs once and returns false without
        /// checking the rest.
        /// </summary>
        public override bool Validate()
        {
            var result = false;
            if (!LeakageDetectedNowPort1 && !LeakageDetectedNowPort2)
            {
                AddLog($"No leakage detected on either port. Port 1: {LeakageDetectedNowPort1}, port 2: {LeakageDetectedNowPort2}, expected at least one True");
            }
            else if (!DeviceNotActivated)
            {
                AddLog($"Device activation state invalid. Activated: {DeviceNotActivated}, expected: True");
            }
            else if (OperationYears != 0)
            {
                AddLog($"Operation years is not zero. Measured: {OperationYears} years, expected: 0 years");
            }
            else if (BatteryVoltage < 3.0)
            {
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
