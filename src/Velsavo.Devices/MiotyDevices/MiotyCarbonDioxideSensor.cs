/*
 * Holds one decoded reading from the Mioty CO2 sensor type and validates it against fixed ranges.
 * The checks run in this order: temperature, humidity, CO2 value, then battery voltage.
 */
namespace Velsavo.Devices.MiotyDevices
{
    public class MiotyCarbonDioxideSensor : MiotyDeviceBase
    {
        public double Temperature { get; set; }

        public double Humidity { get; set; }

        public ushort CarbonDioxide { get; set; }

        public double BatteryVoltage { get; set; }

        public MiotyCarbonDioxideSensor()
        {
        }

        /// <summary>
        /// Inclusive at both ends: 15.0 and 35.0 C pass, while 35.01 fails. The humidity and CO2
        /// checks below are inclusive as well.
        /// </summary>
        public bool IsTemperatureValid()
        {
            return Temperature >= 15 && Temperature <= 35;
        }
        public bool IsHumidityValid()
        {
            return Humidity >= 10 && Humidity <= 95;
        }

        public bool IsCarbonDioxideValid()
        {
            return CarbonDioxide >= 50 && CarbonDioxide <= 3000;
        }

        /// <summary>
        /// Stops at the first failing check and logs only that one. A reading with a bad
        /// temperature and a low battery therefore reports just the temperature.
        /// </summary>
        public override bool Validate()
        {
            var result = false;
            if (!IsTemperatureValid())
            {
                AddLog($"Temperature is OOB. Measured: {Temperature:0.##} C, expected: 15 - 35 C");
            }
            else if (!IsHumidityValid())
            {
                AddLog($"Humidity is OOB. Measured: {Humidity:0.#} %, expected: 10 - 95 %");
            }
            else if (!IsCarbonDioxideValid())
            {
                AddLog($"CO2 value is invalid. Measured: {CarbonDioxide} ppm, expected: 50 - 3000 ppm");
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
