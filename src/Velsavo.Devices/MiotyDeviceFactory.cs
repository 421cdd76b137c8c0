/*
 * Turns a raw Mioty message into a typed device object. DecodeDevice extracts a payload with
 * MiotyHelper and the blueprint, then picks a builder by the blueprint's TypeEui. Each builder
 * reads named payload fields into its device class. The resulting device then gets each payload
 * field recorded as a test result, plus its ID, blueprint and payload. Missing input, an unknown
 * type or any exception gives null instead of a device.
 */
using System;
using Velsavo.Devices.MiotyDevices;
using Velsavo.Mioty;
using Velsavo.Mioty.Models;
using log4net;

namespace Velsavo.Devices
{
    public static class MiotyDeviceFactory
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MiotyDeviceFactory));

        /// <summary>
        /// Callers get null, never an exception, from this method. dataBytes is not checked here;
        /// it goes straight to extraction, and anything thrown there ends in the catch below.
        /// </summary>
        public static MiotyDeviceBase DecodeDevice(string miotyId, byte[] dataBytes, MiotyBlueprint blueprint)
        {
            // Checked before the try, so these inputs return null without any log entry.
            if (string.IsNullOrEmpty(miotyId) || blueprint is null)
            {
                return null;
            }

            try
            {
                // Extraction runs before type dispatch. A payload that fails to extract therefore
                // logs an error even when its TypeEui is unsupported.
                var payload = MiotyHelper.ExtractPayload(dataBytes, blueprint);

                MiotyDeviceBase device = null;
                // TypeEui is matched as an exact, case-sensitive string. Two identifiers share the
                // leakage builder and two share the dry contact builder. A new device type needs a
                // case here, a builder and a device class.
                switch (blueprint.TypeEui)
                {
                    case "A0412D0920001101":
                        device = ProcessCarbonDioxideDeviceData(payload);
                        break;

                    case "A0412D0920001201":
                        device = ProcessTemperatureHumiditySensorData(payload);
                        break;

                    case "A0412D0920005601":
                        device = ProcessDoorWindowDetectorData(payload);
                        break;

                    case "A0412D0920006101":
                    case "A0412D0920005801":
                        device = ProcessLeakageDetectorData(payload);
                        break;

                    case "A0412D0920006601":
                    case "A0412D0920006701":
                        device = ProcessDryContactData(payload);
                        break;

                    // An unsupported type only logs a warning. device stays null, so the method
                    // falls through to return null.
                    default:
                        Logger.Warn($"Unsupported TypeEui '{blueprint.TypeEui}' in blueprint for device '{miotyId}'!");
                        break;
                }

                // Results are added here, not in the builders, so every payload field is recorded
                // in enumeration order, including fields the builder ignores. The device was
                // created in this call, so no handler is subscribed to its change event yet.
                if (device != null)
                {
                    foreach (var field in payload)
                    {
                        device.AddTestResult(field);
                    }

                    // These are set after construction because the builders receive only the
                    // payload.
                    device.MiotyId = miotyId;
                    device.Blueprint = blueprint;
                    device.Payload = payload;
                    return device;
                }
            }
            catch (Exception ex)
            {
                // Logs any exception from extraction, a builder or the test-result step together
                // with the device ID, then falls through to return null.
                Logger.Error($"Failed to decode Mioty device with ID '{miotyId}'", ex);
            }

            return null;
        }

        /// <summary>
        /// Reads four fields: temperature, humidity and battery voltage as double and the CO2 value
        /// as ushort.
        /// </summary>
        private static MiotyDeviceBase ProcessCarbonDioxideDeviceData(MiotyPayload payload)
        {
            Logger.Info("Processing CO2-sensor data");

            var temperatureField = payload?.GetField("temp_1");
            var humidityField = payload?.GetField("humidity_1");
            var carbonDioxideField = payload?.GetField("co2_1");
            var batteryVoltageField = payload?.GetField("batt");

            return new MiotyCarbonDioxideSensor
            {
                Temperature = temperatureField.GetValue<double>(),
                Humidity = humidityField.GetValue<double>(),
                CarbonDioxide = carbonDioxideField.GetValue<ushort>(),
                BatteryVoltage = batteryVoltageField.GetValue<double>(),
            };
        }

        /// <summary>
        /// Unlike the other builders, temperature and humidity are optional here. TryGetField is
        /// used, and a missing field leaves the property null. The device's validation treats a
        /// null temperature as a failure and a null humidity as a pass.
        /// </summary>
        private static MiotyDeviceBase ProcessTemperatureHumiditySensorData(MiotyPayload payload)
        {
            Logger.Info("Processing temperature & humidity sensor data");

            double? temperature = null;
            var temperatureField = payload?.TryGetField("temp_1");
            if (temperatureField is not null)
            {
                temperature = temperatureField.GetValue<double?>();
            }

            double? humidity = null;
            var humidityField = payload?.TryGetField("humidity_1");
            if (humidityField is not null)
            {
                humidity = humidityField.GetValue<double?>();
            }

            // The remaining four fields are fetched with GetField, as in the other builders.
            var operationDaysField = payload?.GetField("op_days");
            var batteryVoltageField = payload?.GetField("batt");
            var sabotageDetectedField = payload?.GetField("sab_detected");
            var deviceNotActivatedField = payload?.GetField("device_not_activated");

            return new MiotyTemperatureHumiditySensorDevice
            {
                Temperature = temperature,
                Humidity = humidity,
                OperationDays = operationDaysField.GetValue<ushort>(),
                BatteryVoltage = batteryVoltageField.GetValue<double>(),
                SabotageDetected = sabotageDetectedField.GetValue<bool>(),
                DeviceNotActivated = deviceNotActivatedField.GetValue<bool>(),
            };
        }

        /// <summary>
        /// Maps an opening counter read as uint, two magnet-alarm flags, years of operation,
        /// battery voltage and separate internal and external sabotage flags.
        /// </summary>
        private static MiotyDeviceBase ProcessDoorWindowDetectorData(MiotyPayload payload)
        {
            Logger.Info("Processing door/window detector data");

            var totalNbrOfOpeningsField = payload?.GetField("total_opening_internal_magnet");
            var internalMagnetAlarmField = payload?.GetField("internal_magnet_alarm");
            var internalMagnetAlarmLast24hField = payload?.GetField("internal_magnet_alarm_last_24h");
            var operationYearsField = payload?.GetField("op_years");
            var batteryVoltageField = payload?.GetField("battery_voltage");
            var sabotageDetectedInternalField = payload?.GetField("sab_detected_internal");
            var sabotageDetectedExternalField = payload?.GetField("sab_detected_external");

            return new MiotyDoorWindowDetector
            {
                TotalNbrOfOpenings = totalNbrOfOpeningsField.GetValue<uint>(),
                InternalMagnetAlarm = internalMagnetAlarmField.GetValue<bool>(),
                InternalMagnetAlarmLast24h = internalMagnetAlarmLast24hField.GetValue<bool>(),
                OperationYears = operationYearsField.GetValue<ushort>(),
                BatteryVoltage = batteryVoltageField.GetValue<double>(),
                SabotageDetectedInternal = sabotageDetectedInternalField.GetValue<bool>(),
                SabotageDetectedExternal = sabotageDetectedExternalField.GetValue<bool>(),
            };
        }

        /// <summary>
        /// The field names number the ports 1 and 2, while the dry contact builder below uses 0 and
        /// 1.
        /// </summary>
        private static MiotyDeviceBase ProcessLeakageDetectorData(MiotyPayload payload)
        {
            Logger.Info("Processing leakage detector kit data");

            var leakageDetectedNowPort1Field = payload?.GetField("leakage_detected_now_port_1");
            var leakageDetectedNowPort2Field = payload?.GetField("leakage_detected_now_port_2");
            var operationYearsField = payload?.GetField("op_years");
            var batteryVoltageField = payload?.GetField("battery_voltage");
            var deviceNotActivatedField = payload?.GetField("device_not_activated");

            return new MiotyLeakageDetector
            {
                LeakageDetectedNowPort1 = leakageDetectedNowPort1Field.GetValue<bool>(),
                LeakageDetectedNowPort2 = leakageDetectedNowPort2Field.GetValue<bool>(),
                OperationYears = operationYearsField.GetValue<ushort>(),
                BatteryVoltage = batteryVoltageField.GetValue<double>(),
                DeviceNotActivated = deviceNotActivatedField.GetValue<bool>(),
            };
        }

        /// <summary>
        /// Each of the two ports has an openings counter, a current-alarm flag and a last-24-hour
        /// alarm flag. Operation years and battery voltage are shared.
        /// </summary>
        private static MiotyDeviceBase ProcessDryContactData(MiotyPayload payload)
        {
            Logger.Info("Processing dry contact data");

            var totalNbrOfOpeningsPort0Field = payload?.GetField("total_openings_port_0");
            var totalNbrOfOpeningsPort1Field = payload?.GetField("total_openings_port_1");
            var currentlyAlarmPort0Field = payload?.GetField("currently_alarm_on_port_0");
            var alarmLast24hPort0Field = payload?.GetField("24h_alarm_on_port_0");
            var currentlyAlarmPort1Field = payload?.GetField("currently_alarm_on_port_1");
            var alarmLast24hPort1Field = payload?.GetField("24h_alarm_on_port_1");
            var operationYearsField = payload?.GetField("op_years");
            var batteryVoltageField = payload?.GetField("battery_voltage");

            return new MiotyDryContactSensor
            {
                TotalNbrOfOpeningsPort0 = totalNbrOfOpeningsPort0Field.GetValue<uint>(),
                TotalNbrOfOpeningsPort1 = totalNbrOfOpeningsPort1Field.GetValue<uint>(),
                CurrentlyAlarmOnPort0 = currentlyAlarmPort0Field.GetValue<bool>(),
                AlarmOnPort0Last24h = alarmLast24hPort0Field.GetValue<bool>(),
                CurrentlyAlarmOnPort1 = currentlyAlarmPort1Field.GetValue<bool>(),
                AlarmOnPort1Last24h = alarmLast24hPort1Field.GetValue<bool>(),
                OperationYears = operationYearsField.GetValue<ushort>(),
                BatteryVoltage = batteryVoltageField.GetValue<double>(),
            };
        }
    }
}
