/*
 * Models a multi-sensor environmental device. The Version from the link header selects a variant,
 * and the variant decides whether CO2, radon or both are expected. Readings and a digital input
 * bit field are set by the caller. Validate first rejects unknown versions and CO2 variants that
 * have no CO2 reading, then records the available values. After that it checks temperature,
 * humidity, pressure, radon sensor state, radon value and CO2 in that order, and stops at the
 * first failure with a log message. Radon and CO2 checks apply only to the variants that support
 * them.
 */
using Velsavo.Mbus.Models;
using System;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusEnvironmentalSensor : MbusDeviceBase
    {
        /// <summary>
        /// Each member is a single bit within DigitalInputValue. Several can be set at once, such
        /// as 0x0500 for RadonReady plus RadonNormalOperation.
        /// </summary>
        public enum DigitalInputIndicatorStatus : ushort
        {
            LedIndicationEnabled = 0x0002,
            SoundIndictionEnabled = 0x0004,
            Co2ExternalError = 0x0008,
            Co2CalibrationNotDone = 0x0040,
            RadonNormalOperation = 0x0100,
            RadonNotInitialized = 0x0200,
            RadonReady = 0x0400,
            RadonErrorReplacementNeeded = 0x0800,
            RadonErrorValueOverflow = 0x1000,
            RadonErrorUnitSetOk = 0x2000,
            RadonErrorNoResponse = 0x4000
        }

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
        public ushort DigitalInputValue
        {
            get;
            set;
        }
        public ushort? CarbonDioxide
        {
            get;
            set;
        }
        public uint? CarbonDioxideSerialNumber
        {
            get;
            set;
        }

        public ushort? Radon
        {
            get;
            set;
        }
        public ushort? Pressure
        {
            get;
            set;
        }

        /// <summary>
        /// Versions 1, 2 and 3 map to Qc, Qr and Qrc. Any other version, including 0, yields
        /// Unknown, which Validate rejects.
        /// </summary>
        public MbusEnvironmentalSensorVariant Variant
        {
            get
            {
                if (this.Version == 1)
                {
                    return MbusEnvironmentalSensorVariant.Qc;
                }
                else if (this.Version == 2)
                {
                    return MbusEnvironmentalSensorVariant.Qr;
                }
                else if (this.Version == 3)
                {
                    return MbusEnvironmentalSensorVariant.Qrc;
                }
                else
                {
                    return MbusEnvironmentalSensorVariant.Unknown;
                }
            }
        }

        /// <summary>
        /// Only Qc (version 1) and Qrc (version 3) carry CO2. Only Qr (version 2) and Qrc carry
        /// radon.
        /// </summary>
        public bool SupportsCarbonDioxide
        {
            get
            {
                return (this.Variant == MbusEnvironmentalSensorVariant.Qc || this.Variant == MbusEnvironmentalSensorVariant.Qrc);
            }
        }

        public bool SupportsRadon
        {
            get
            {
                return (this.Variant == MbusEnvironmentalSensorVariant.Qr || this.Variant == MbusEnvironmentalSensorVariant.Qrc);
            }
        }

        public MbusEnvironmentalSensor(
            MbusLinkHeader linkHeader,
            MbusTransportHeader transportHeader)
            : base(linkHeader, transportHeader)
        {
        }

        /// <summary>
        /// Limits are inclusive, matching the text of the log message in Validate.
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
        /// <summary>
        /// A null pressure counts as valid because the sensor may be absent. A present value must
        /// lie within 950 to 1050 inclusive, so 949 fails.
        /// </summary>
        public bool IsPressureValid()
        {
            bool isValid = false;
            if (this.Pressure != null)
            {
                if (this.Pressure >= 950 && this.Pressure <= 1050)
                {
                    isValid = true;
                }
            }
            else
            {
                // Pressure sensor not present
                isValid = true;
            }

            return isValid;
        }
        /// <summary>
        /// Unlike pressure, a null CO2 value is invalid. Callers apply this check only to variants
        /// that support CO2.
        /// </summary>
        public bool IsCarbonDioxideValid()
        {
            bool isValid = false;
            if (this.CarbonDioxide != null)
            {
                if (this.CarbonDioxide >= 50 && this.CarbonDioxide <= 3000)
                {
                    isValid = true;
                }
            }
            return isValid;
        }
        /// <summary>
        /// The NoResponse bit (0x4000) must be clear, and Ready (0x0400) or NormalOperation
        /// (0x0100) must be set. For example, 0x0400 passes, 0x4400 fails, and 0x0200 (only
        /// NotInitialized) fails.
        /// </summary>
        public bool IsRadonSensorValid()
        {
            bool isValid = false;
            if (!HasDigitalInput(DigitalInputIndicatorStatus.RadonErrorNoResponse))
            {
                if (HasDigitalInput(DigitalInputIndicatorStatus.RadonReady) || HasDigitalInput(DigitalInputIndicatorStatus.RadonNormalOperation))
                {
                    isValid = true;
                }
            }
            return isValid;
        }
        /// <summary>
        /// The radon value matters only when the NormalOperation bit is set, and it must then be
        /// present and at most 200. Without that bit the reading is ignored and this returns true,
        /// even when Radon is null.
        /// </summary>
        public bool IsRadonValid()
        {
            bool isValid = false;
            if (HasDigitalInput(DigitalInputIndicatorStatus.RadonNormalOperation))
            {
                if (this.Radon != null)
                {
                    if (this.Radon >= 0 && this.Radon <= 200)
                    {
                        isValid = true;
                    }
                }
            }
            else
            {
                // Radon measurement not performed, so value kan be ignored
                isValid = true;
            }
            return isValid;
        }

        /// <summary>
        /// Nothing is recorded for an unknown variant, because the method returns before any test
        /// result is added. For known variants the identification is logged first, so the variant
        /// name appears before any result.
        /// </summary>
        public override bool Validate()
        {
            string variantName = GetVariantName(this.Variant);
            if (this.Variant == MbusEnvironmentalSensorVariant.Unknown)
            {
                AddLog(string.Format("Unknown LLA version: {0}", Version));
                return false;
            }
            else
            {
                AddLog("Identified as " + variantName);
            }

            // A CO2 variant without a CO2 reading fails here, before temperature or humidity are
            // recorded.
            if (SupportsCarbonDioxide && CarbonDioxide == null)
            {
                AddLog("CO2 value is missing for " + variantName);
                return false;
            }

            AddTemperatureTestResult(Temperature);
            AddHumidityTestResult(Humidity);
            AddHexTestResult("Digital input value", DigitalInputValue);

            // Optional readings are recorded only when present and, for radon and CO2, only when
            // the variant supports them. Absent values therefore leave no test result.
            if (this.Pressure != null)
            {
                AddPressureTestResult(this.Pressure.Value);
            }
            if (SupportsRadon && this.Radon != null)
            {
                AddRadonTestResult(this.Radon.Value);
            }
            if (SupportsCarbonDioxide && this.CarbonDioxide != null)
            {
                AddCarbonDioxideTestResult(this.CarbonDioxide.Value);
            }
            if (SupportsCarbonDioxide && this.CarbonDioxideSerialNumber != null)
            {
                AddHexTestResult("CO2 serial number", this.CarbonDioxideSerialNumber.Value);
            }

            // Each failing check returns false at once, so later checks never run. A Qr device
            // with a bad temperature and a broken radon sensor logs only the temperature.
            if (!IsTemperatureValid())
            {
                this.AddLog(string.Format("Temperature is OOB. Measured: {0:0.##} C, expected: 15 - 35 C", Temperature));
                return false;
            }
            else if (!IsHumidityValid())
            {
                this.AddLog(string.Format("Humidity is OOB. Measured: {0:0.#} %, expected: 10 - 95 %", Humidity));
                return false;
            }
            else if (!IsPressureValid())
            {
                this.AddLog(this.Pressure == null ? "Pressure value is missing" : string.Format("Pressure value is invalid. Measured: {0} mbar, expected: 950 - 1050 mbar", this.Pressure.Value));
                return false;
            }
            else if (SupportsRadon && !IsRadonSensorValid())
            {
                AddLog(string.Format("Radon sensor is invalid. Digital input value: 0x{0:X4}, expected RadonReady or RadonNormalOperation without RadonErrorNoResponse", DigitalInputValue));
                return false;
            }
            else if (SupportsRadon && !IsRadonValid())
            {
                this.AddLog(this.Radon == null ? "Radon value is missing" : string.Format("Radon value is invalid. Measured: {0} Bq/m3, expected: 0 - 200 Bq/m3", this.Radon.Value));
                return false;
            }
            else if (SupportsCarbonDioxide && !IsCarbonDioxideValid())
            {
                this.AddLog(this.CarbonDioxide == null ? "CO2 value is missing" : string.Format("CO2 value is invalid. Measured: {0} ppm, expected: 50 - 3000 ppm", this.CarbonDioxide.Value));
                return false;
            }

            return true;
        }

        private static string GetVariantName(MbusEnvironmentalSensorVariant variant)
        {
            switch (variant)
            {
                case MbusEnvironmentalSensorVariant.Qc:
                    return "Q-C";
                case MbusEnvironmentalSensorVariant.Qr:
                    return "Q-R";
                case MbusEnvironmentalSensorVariant.Qrc:
                    return "Q-RC";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Requires all bits of the argument to be set. Each enum member is a single bit, so this
        /// is a test of that one bit.
        /// </summary>
        public bool HasDigitalInput(DigitalInputIndicatorStatus digitalInput)
        {
            return ((DigitalInputValue & (ushort)digitalInput) == (ushort)digitalInput);
        }
    }
}
