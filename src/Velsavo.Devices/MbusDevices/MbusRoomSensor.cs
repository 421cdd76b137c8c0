/*
 * Validates a room sensor's temperature, humidity, supply voltage and two sabotage ADC readings.
 * Validate first records a test result for each value that is present. It then runs the checks in
 * a fixed order, logs only the first failure, and returns true only if every check passes.
 * Temperature is required, while missing humidity or voltage still passes.
 */
using Velsavo.Mbus.Models;
using System;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusRoomSensor : MbusDeviceBase
    {
        public double? Temperature { get; set; }
        public double? Humidity { get; set; }
        public ushort? Voltage { get; set; }
        public ushort? SabotageAdcMeasured { get; set; }
        public ushort? SabotageAdcCalculated { get; set; }

        public MbusRoomSensor(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
            : base(linkHeader, transportHeader)
        {
        }

        /// <summary>
        /// Bounds are strict, so 15 and 30 themselves fail, and a missing temperature also fails.
        /// </summary>
        public bool IsTemperatureValid()
        {
            if (this.Temperature != null &&
                this.Temperature > 15 &&
                this.Temperature < 30)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Bounds are inclusive from 10 to 95. Unlike temperature, a null humidity counts as valid,
        /// so only an out-of-range value fails.
        /// </summary>
        public bool IsHumidityValid()
        {
            if (this.Humidity != null &&
                this.Humidity >= 10 &&
                this.Humidity <= 95)
            {
                return true;
            }
            return Humidity == null;
        }

        /// <summary>
        /// Compares millivolts against the threshold, which defaults to 3000. For example, 2999
        /// fails and 3000 passes; a null voltage passes.
        /// </summary>
        public bool IsVoltageValid(int minVoltageMillis = 3000)
        {
            if (this.Voltage != null && (int)this.Voltage >= minVoltageMillis)
            {
                return true;
            }
            return Voltage == null;
        }

        /// <summary>
        /// Returns true, meaning sabotage, when the measured reading is at most the calculated
        /// reading plus 30, and false when it is above that. For example, with calculated 100,
        /// measured 130 gives true and measured 131 gives false. If either value is missing the
        /// result is false.
        /// </summary>
        public bool IsSabotageDetected()
        {
            if (this.SabotageAdcMeasured != null && this.SabotageAdcCalculated != null)
            {
                if (this.SabotageAdcMeasured > (this.SabotageAdcCalculated + 30))
                {
                    return false;
                }

                return true;
            }
            return false; // Cannot determine sabotage if not measured or calculated
        }

        public override bool Validate()
        {
            // Results are added before any check, so they appear even when validation fails.
            if (this.Temperature != null)
            {
                this.AddTemperatureTestResult((double)this.Temperature);
            }
            if (this.Humidity != null)
            {
                this.AddHumidityTestResult((double)this.Humidity);
            }
            if (this.Voltage != null)
            {
                this.AddVoltageTestResult((int)this.Voltage);
            }
            if (this.SabotageAdcMeasured  != null)
            {
                this.AddVoltageTestResult("Sabotage ADC (measured)", (int)this.SabotageAdcMeasured);
            }
            if (this.SabotageAdcCalculated != null)
            {
                this.AddVoltageTestResult("Sabotage ADC (calculated)", (int)this.SabotageAdcCalculated);
            }
            
            // In this else-if chain, later checks run only when earlier ones pass. IsVoltageValid
            // is called with its default of 3000 mV, which matches the log text.
            if (!IsTemperatureValid())
            {
                if (this.Temperature == null)
                {
                    this.AddLog($"Temperature is missing");
                }
                else
                {
                    this.AddLog($"Temperature is OOB. Measured: {((Double)this.Temperature).ToString("0.##")} C, expected: > 15 C and < 30 C");
                }
            }
            else if (!IsHumidityValid())
            {
                if (this.Humidity == null)
                {
                    this.AddLog($"Humidity is missing");
                }
                else
                {
                    this.AddLog($"Humidity is OOB. Measured: {((Double)this.Humidity).ToString("0.#")} %, expected: 10 - 95 %");
                }
            }
            else if (!IsVoltageValid())
            {
                if (this.Voltage == null)
                {
                    this.AddLog($"Voltage is missing");
                }
                else
                {
                    this.AddLog($"Voltage invalid. Measured: {((UInt16)this.Voltage).ToString()} mV, expected: >= 3000 mV");
                }
            }
            else if (IsSabotageDetected())
            {
                this.AddLog($"Sabotage detected. Measured ADC: {this.SabotageAdcMeasured} mV, calculated ADC: {this.SabotageAdcCalculated} mV, expected measured ADC > calculated ADC + 30 mV");
            }
            else
            {
                return true;
            }
            return false;
        }
    }
}
