/*
 * Holds one reading set from this M-Bus device type: the current voltage, plus the highest and
 * lowest voltage of the last 24 hours with the hours since each, and validates it. Validate first
 * records all five values as test results. It then passes only on the current voltage, so the
 * 24-hour figures are reported but never checked.
 */
using Velsavo.Mbus.Models;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusAdConverter : MbusDeviceBase
    {
        public ushort CurrentVoltage { get; set; }

        public ushort HighestVoltageLast24h { get; set; }

        public byte HoursSinceHighestVoltage { get; set; }

        public ushort LowestVoltageLast24h { get; set; }

        public byte HoursSinceLowestVoltage { get; set; }

        public MbusAdConverter(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
          : base(linkHeader, transportHeader)
        {
        }

        public override bool Validate()
        {
            // Recording comes before the range check, so every reading is reported even when
            // validation fails.
            AddVoltageTestResult("Current", CurrentVoltage);
            AddVoltageTestResult("Highest24h", HighestVoltageLast24h);
            AddDurationTestResult("HoursSinceHighest", HoursSinceHighestVoltage);
            AddVoltageTestResult("Lowest24h", LowestVoltageLast24h);
            AddDurationTestResult("HoursSinceLowest", HoursSinceLowestVoltage);

            var result = false;

            // Both bounds are inclusive. 1900 and 2100 mV pass, 1899 logs "too low" and 2101 logs
            // "too high", each with a single message and a false result.
            if (CurrentVoltage < 1900)
            {
                AddLog($"Current voltage too low. Measured: {CurrentVoltage} mV, expected: 1900 - 2100 mV");
            }
            else if (CurrentVoltage > 2100)
            {
                AddLog($"Current voltage too high. Measured: {CurrentVoltage} mV, expected: 1900 - 2100 mV");
            }
            else
            {
                result = true;
            }

            return result;
        }
    }
}
