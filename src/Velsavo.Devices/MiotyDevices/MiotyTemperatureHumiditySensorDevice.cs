/*
 * Holds a decoded Mioty temperature and humidity sensor message and validates it. Temperature and
 * humidity are null when the payload lacked those fields.
 */
using Velsavo.Mioty.Models;

namespace Velsavo.Devices.MiotyDevices
{
    public class MiotyTemperatureHumiditySensorDevice : MiotyDeviceBase
    {
        public double? Temperature { get; set; }

        public double? Humidity { get; set; }

        public ushort OperationDays { get; set; }

        public double BatteryVoltage { get; set; }

        public bool SabotageDetected { get; set; }

        public bool DeviceNotActivated { get; set; }

        public MiotyTemperatureHumiditySensorDevice()
        {
        }

        /// <summary>
        /// Temperature is required and both bounds are exclusive: null, 15.0 and 30.0 all fail,
        /// while 15.01 passes.
        /// </summary>
        public bool IsTemperatureValid()
        {
            return Temperature is not null && Temperature > 15 && Temperature < 30;
        }

        /// <summary>
        /// Humidity is optional, so null passes. Otherwise the inclusive 10 to 95 % range applies,
        /// because &amp;&amp; binds tighter than ||.
        /// </summary>
        public bool IsHumidityValid()
        {
            return Humidity is null || Humidity >= 10 && Humidity <= 95;
        }

        /// <summary>
        /// Stops at the first failing check and logs one message. For a null temperature the log
        /// says it is missing instead of printing a value. After the ranges, operation days must be
        /// zero, battery voltage at least 3.0 V, DeviceNotActivated true and sabotage not detected.
        /// </summary>
        public override bool Validate()
        {
            if (!IsTemperatureValid())
            {
                AddLog(Temperature is null
                    ? "Temperature is missing"
                    : $"Temperature is OOB. Measured: {Temperature.Value:0.##} C, expected: > 15 C and < 30 C");
            }
            else if (!IsHumidityValid())
            {
                AddLog(Humidity is null
                    ? "Humidity is missing"
                    : $"Humidity is OOB. Measured: {Humidity.Value:0.#} %, expected: 10 - 95 %");
            }
            else if (OperationDays != 0)
            {
                AddLog($"Operation days is not zero. Measured: {OperationDays} days, expected: 0 days");
            }
            else if (BatteryVoltage < 3.0)
            {
                AddLog($"Battery voltage is too low. Measured: {BatteryVoltage:0.##} V, expected: >= 3.0 V");
            }
            else if (!DeviceNotActivated)
            {
                AddLog($"Device activation state invalid. Activated: {DeviceNotActivated}, expected: True");
            }
            else if (SabotageDetected)
            {
                AddLog($"Sabotage detected. Measured: {SabotageDetected}, expected: False");
            }
            else
            {
                return true;
            }

            return false;
        }
    }
}
