/*
 * Validates a VOC sensor's temperature, humidity and VOC reading, with two optional day counters
 * that are only reported. Validate records each value, then checks temperature, humidity and VOC
 * in that order. It logs only the first failure and passes only when all three checks succeed.
 */
using Velsavo.Mbus.Models;
using System;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusVocSensor : MbusDeviceBase
    {
        public double Temperature { get; set; }
        public double Humidity { get; set; }
        public ushort Voc { get; set; }
        public ushort? OnTimeDays { get; set; }
        public ushort? TotalOperatingTimeDays { get; set; }

        public MbusVocSensor(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
            : base(linkHeader, transportHeader)
        {
        }

        /// <summary>
        /// Bounds are inclusive from 15 to 35, wider than the room sensor's strict 15 to 30. For
        /// example, 35.0 passes and 35.01 fails.
        /// </summary>
        public bool IsTemperatureValid()
        {
            if (this.Temperature >= 15 && this.Temperature <= 35)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Bounds are inclusive from 10 to 95. Humidity is a plain double here, so there is no
        /// missing case.
        /// </summary>
        public bool IsHumidityValid()
        {
            if (this.Humidity >= 10 &&
                this.Humidity <= 95)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The value must be strictly below 500, so 499 passes and 500 fails.
        /// </summary>
        public bool IsVocValid()
        {
            if (this.Voc < 500)
            {
                return true;
            }
            return false;
        }

        public override bool Validate()
        {
            this.AddTemperatureTestResult(this.Temperature);
            this.AddHumidityTestResult(this.Humidity);
            this.AddTestResult("VOC value", this.Voc);
            // The day counters are reported only when present and never affect the result.
            if (this.OnTimeDays != null)
            {
                this.AddTestResult("On time", this.OnTimeDays.ToString(), "days");
            }
            if (this.TotalOperatingTimeDays != null)
            {
                this.AddTestResult("Total operating time", this.TotalOperatingTimeDays.ToString(), "days");
            }

            bool testSuccess = false;
            if (!IsTemperatureValid())
            {
                this.AddLog($"Temperature is OOB. Measured: {Temperature.ToString("0.##")} C, expected: 15 - 35 C");
            }
            else if (!IsHumidityValid())
            {
                this.AddLog($"Humidity is OOB. Measured: {Humidity.ToString("0.#")} %, expected: 10 - 95 %");
            }
            else if (!IsVocValid())
            {
                this.AddLog($"VOC value is invalid. Measured: {Voc}, expected: < 500");
            }
            else
            {
                testSuccess = true;
            }

            return testSuccess;
        }
    }
}
