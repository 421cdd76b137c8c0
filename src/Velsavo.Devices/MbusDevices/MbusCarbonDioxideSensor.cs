/*
 * Models a carbon dioxide sensor that reports temperature, humidity and CO2, and judges one
 * reading against fixed limits. The three values are set by the caller after construction.
 * Validate records each value as a test result, then checks the values against their ranges in
 * order and logs the first one that is out of range.
 */
using Velsavo.Mbus.Models;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusCarbonDioxideSensor : MbusDeviceBase
    {
        public double Temperature
        {
            get;
            set;
        }
        public double Humidity
        {
            get;
            set;
        }
        public ushort CarbonDioxide
        {
            get;
            set;
        }

        public MbusCarbonDioxideSensor(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
            : base(linkHeader, transportHeader)
        {
        }

        /// <summary>
        /// Both limits are inclusive: 15 and 35 pass, while 14.99 or 35.01 fail. The humidity check
        /// (10 to 95 %) and the CO2 check (50 to 3000 ppm) work the same way.
        /// </summary>
        public bool IsTemperatureValid()
        {
            bool isValid = false;
            if (this.Temperature >= 15 && this.Temperature <= 35)
            {
                isValid = true;
            }
            return isValid;
        }
        public bool IsHumidityValid()
        {
            bool isValid = false;
            if (this.Humidity >= 10 && this.Humidity <= 95)
            {
                isValid = true;
            }
            return isValid;
        }
        public bool IsCarbonDioxideValid()
        {
            bool isValid = false;
            if (this.CarbonDioxide >= 50 && this.CarbonDioxide <= 3000)
            {
                isValid = true;
            }
            return isValid;
        }

        /// <summary>
        /// All three values are recorded before any check, so a failing device still reports every
        /// reading. The checks form an else-if chain in the order temperature, humidity, CO2. Only
        /// the first failure is logged, and the result is true only when all three pass.
        /// </summary>
        public override bool Validate()
        {
            AddTemperatureTestResult(Temperature);
            AddHumidityTestResult(Humidity);
            AddTestResult("CO2", CarbonDioxide);

            bool overallSuccess = false;

            if (!IsTemperatureValid())
            {
                this.AddLog(string.Format("Temperature is OOB. Measured: {0:0.##} C, expected: 15 - 35 C", Temperature));
            }
            else if (!IsHumidityValid())
            {
                this.AddLog(string.Format("Humidity is OOB. Measured: {0:0.#} %, expected: 10 - 95 %", Humidity));
            }
            else if (!IsCarbonDioxideValid())
            {
                AddLog(string.Format("CO2 value is invalid. Measured: {0} ppm, expected: 50 - 3000 ppm", CarbonDioxide));
            }
            else
            {
                overallSuccess = true;
            }
            return overallSuccess;
        }
    }
}
