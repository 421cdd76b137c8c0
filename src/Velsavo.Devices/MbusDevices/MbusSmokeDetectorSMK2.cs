/*
 * Validates a second smoke detector type from its status word, voltages, sensitivity, counters and
 * optional ADC readings. Validate records every value, then logs the transport status and any ADC
 * values. The PowerLow bit of the transport status is read as a PCB test mode, and it selects one
 * of two paths. In test mode only an exact status word is required. Otherwise the code requires a
 * set manufacturer status bit, another exact status word, a non-zero sensitivity and a non-zero
 * function test count. Only the first failing check is logged.
 */
using Velsavo.Mbus.Models;
using System;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusSmokeDetectorSMK2 : MbusDeviceBase
    {
        public uint DeviceStatusSmokeAlarm { get; set; }
        public ushort RadioVoltage { get; set; }
        public ushort SmokeDetectorVoltage { get; set; }
        public ushort LastMeasuredSensitivitySmokeLevel { get; set; }
        public ushort NbrOfHoursUntilNextTest { get; set; }
        public ushort NbrOfHoursSinceLastTest { get; set; }
        public ushort NbrOfDaysMounted { get; set; }
        public uint NbrOfFunctionTests { get; set; }
        public uint NbrOfAlarms { get; set; }
        public ushort? AdcBatteryRadio { get; set; }
        public ushort? AdcMicrophone { get; set; }


        public MbusSmokeDetectorSMK2(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
            : base(linkHeader, transportHeader)
        {
        }

        /// <summary>
        /// True when any bit of the given flag is set in the 32-bit status word.
        /// </summary>
        public bool HasStatus(MbusSmokeDetectorSMK2Status status)
        {
            return (this.DeviceStatusSmokeAlarm & (uint)status) != 0;
        }

        public override bool Validate()
        {
            this.AddLog($"Transport header status: {this.TransportStatus.ToString()}");
            this.AddHexTestResult("Device status smoke alarm", DeviceStatusSmokeAlarm);
            this.AddVoltageTestResult("Voltage (radio)", RadioVoltage);
            this.AddVoltageTestResult("Voltage (smoke detector)", SmokeDetectorVoltage);
            this.AddHexTestResult("Last measured senisitivity smoke level", LastMeasuredSensitivitySmokeLevel);
            this.AddQuantityTestResult("Nbr of hours until next test", NbrOfHoursUntilNextTest);
            this.AddQuantityTestResult("Nbr of hours since last test", NbrOfHoursSinceLastTest);
            this.AddQuantityTestResult("Nbr of days mounted", NbrOfDaysMounted);
            this.AddQuantityTestResult("Nbr of function tests", NbrOfFunctionTests);
            this.AddQuantityTestResult("Nbr of alarms", NbrOfAlarms);

            // The transport header's PowerLow bit is reused as the test-mode marker, and it
            // decides which status word is expected below.
            var pcbTestMode = this.TransportStatus.PowerLow;
            if(pcbTestMode)
            {
                AddLog($"PCB test-mode detected");
			}
            if (AdcBatteryRadio != null)
            {
                AddLog($"ADC battery radio: {((UInt16)AdcBatteryRadio).ToString()}mV");
            }
            if (AdcMicrophone != null)
            {
                AddLog($"ADC microphone: {((UInt16)AdcMicrophone).ToString()}mV");
            }

            // Stays false unless a branch reaches its final success case.
            bool testOK = false;
            // The voltage and ADC checks come before the mode branch, so they apply in both modes.
            // An absent ADC reading is skipped, and only a present zero fails.
            if (RadioVoltage == 0)
            {
                this.AddLog($"Invalid battery radio voltage. Measured: {RadioVoltage} mV, expected: > 0 mV");
            }
            else if (AdcBatteryRadio != null && AdcBatteryRadio == 0)
            {
                this.AddLog($"Invalid ADC reading for battery (radio). Measured: {AdcBatteryRadio} mV, expected: > 0 mV");
            }
            else if (AdcMicrophone != null && AdcMicrophone == 0)
            {
                this.AddLog($"Invalid ADC reading for microphone. Measured: {AdcMicrophone} mV, expected: > 0 mV");
            }
            else if (pcbTestMode)
            {
                // Requires an exact match, so any extra or missing status bit fails.
                if (DeviceStatusSmokeAlarm != 0x000080A0u)
                {
                    this.AddLog($"Invalid device status smoke alarm. Measured: 0x{DeviceStatusSmokeAlarm.ToString("X8")}, expected: 0x000080A0");
                }
                else
                {
                    testOK = true;
                }
            }
            else 
            {
                // Outside test mode, bit 0x04 of the manufacturer-specific status must be set, and
                // the log text links this to the test button being pressed.
                if ((TransportStatus.ManufacturerSpecificStatus & 0x04) != 0x04)
                {
                    this.AddLog($"Invalid manufacturer specific status. Measured: 0x{TransportStatus.ManufacturerSpecificStatus.ToString("X2")}, expected bit 0x04 to be set (test-button not pressed?)");
                }
				else if (DeviceStatusSmokeAlarm != 0x000480A0u)
                {
                    // This expected word differs from the test-mode one only by 1 << 18, the
                    // ManualTestPerformed flag of MbusSmokeDetectorSMK2Status.
                    this.AddLog($"Invalid device status smoke alarm. Measured: 0x{DeviceStatusSmokeAlarm.ToString("X8")}, expected: 0x000480A0");
                }
                else if (LastMeasuredSensitivitySmokeLevel == 0)
                {
                    this.AddLog($"Invalid last measured sensitivity smoke level. Measured: {LastMeasuredSensitivitySmokeLevel}, expected: > 0");
                }
                else if (NbrOfFunctionTests == 0)
                {
                    this.AddLog($"Invalid nbr of function tests. Measured: {NbrOfFunctionTests}, expected: > 0");
                }
                else
                {
                    testOK = true;
                }
            }

            return testOK;
        }
    }
}
