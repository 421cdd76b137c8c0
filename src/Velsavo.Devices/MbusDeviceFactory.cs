/*
 * Turns a received wireless M-Bus telegram into a typed device object, and answers whether a link
 * header or an Article denotes one of several device families. A family is identified by
 * manufacturer code, device type and version. DecodeDevice takes the parsed link and transport
 * headers plus the application bytes, decrypts them when the headers mark the payload as
 * encrypted, strips leading 0x2F bytes and parses every data record once. It then dispatches on
 * the link header's device type to one private handler per type. Each handler picks records from
 * that shared MbusDatarecordCollection, often branching on a version byte, and fills a subclass of
 * MbusDeviceBase. Unsupported types or versions and any exception raised while decoding all end in
 * a null result.
 */
using System;
using Velsavo.Mbus;
using Velsavo.Mbus.Models;
using Velsavo.Mbus.Models.Datarecords;
using Velsavo.Helpers;
using static Velsavo.Mbus.Models.Datarecords.Dib;
using Velsavo.Online.Models;
using log4net;
using Velsavo.Devices.MbusDevices;

namespace Velsavo.Devices
{
    /// <summary>
    /// All members are static, and the only fields are the logger and read-only tables, so callers
    /// need no instance and no call order.
    /// </summary>
    public static class MbusDeviceFactory
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(MbusDeviceFactory));
        /// <summary>
        /// Compared ignoring case by IsVelsavoManufacturer. Only headers with this code pass the
        /// header-based Is… checks and the radio converter handler.
        /// </summary>
        private const string VelsavoManufacturerCode = "LAS";
        /// <summary>
        /// A device family is recognised by its device type plus a version found in its table. The
        /// two RADIO_CONVERTER_METER tables (this one and ModbusMasterVersions) share no value, and
        /// neither do the two ELECTRICITY tables. So at most one check per type can succeed for a
        /// given header.
        /// </summary>
        private static readonly byte[] MbusMasterVersions = { 4, 5, 30, 31 };
        private static readonly byte[] ModbusMasterVersions = { 20, 21, 25 };
        private static readonly byte[] MbusOpticalPulseCounterVersions = { 10, 11 };
        private static readonly byte[] HanP1ConverterVersions = { 15, 16 };

        /// <summary>
        /// The header overloads check manufacturer, device type and version. The Article overloads
        /// check type and version through Article.DoesMatchMbusDevice. Example: manufacturer "las",
        /// type RADIO_CONVERTER_METER, version 30 gives true.
        /// </summary>
        public static bool IsMbusMaster(MbusLinkHeader linkHeader)
        {
            return MatchesDevice(linkHeader, MbusDeviceType.RADIO_CONVERTER_METER, MbusMasterVersions);
        }

        /// <summary>
        /// Same family test made against an Article rather than a received header.
        /// </summary>
        public static bool IsMbusMaster(Article article)
        {
            return MatchesDevice(article, MbusDeviceType.RADIO_CONVERTER_METER, MbusMasterVersions);
        }

        /// <summary>
        /// Versions 20, 21 or 25 with the radio converter type.
        /// ProcessDecodedRadioConverterMeterEventData relies on this check to choose its Modbus
        /// branch.
        /// </summary>
        public static bool IsModbusMaster(MbusLinkHeader linkHeader)
        {
            return MatchesDevice(linkHeader, MbusDeviceType.RADIO_CONVERTER_METER, ModbusMasterVersions);
        }

        public static bool IsModbusMaster(Article article)
        {
            return MatchesDevice(article, MbusDeviceType.RADIO_CONVERTER_METER, ModbusMasterVersions);
        }

        /// <summary>
        /// Shares the ELECTRICITY type with the HAN/P1 check; only the version numbers, 10 and 11
        /// here, separate the two.
        /// </summary>
        public static bool IsMbusOpticalPulseCounter(MbusLinkHeader linkHeader)
        {
            return MatchesDevice(linkHeader, MbusDeviceType.ELECTRICITY, MbusOpticalPulseCounterVersions);
        }

        public static bool IsMbusOpticalPulseCounter(Article article)
        {
            return MatchesDevice(article, MbusDeviceType.ELECTRICITY, MbusOpticalPulseCounterVersions);
        }

        /// <summary>
        /// Versions 15 and 16 of the ELECTRICITY type with manufacturer LAS.
        /// </summary>
        public static bool IsHanP1Converter(MbusLinkHeader linkHeader)
        {
            return MatchesDevice(linkHeader, MbusDeviceType.ELECTRICITY, HanP1ConverterVersions);
        }

        public static bool IsHanP1Converter(Article article)
        {
            return MatchesDevice(article, MbusDeviceType.ELECTRICITY, HanP1ConverterVersions);
        }

        /// <summary>
        /// Implements the decoder specified in "1.pdf" and "2.pdf", chapter 6.0.
        /// </summary>
        public static MbusDeviceBase DecodeDevice(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader,
                        byte[] dataBytes, byte[] keyBytes = null)
        {
            // A missing header yields null at once, before the try. As a result, the log message
            // in the catch can read linkHeader fields without a null check.
            if (linkHeader == null || transportHeader == null)
            {
                return null;
            }

            // Everything from here on runs inside one try. Any exception from decryption, record
            // parsing or a handler ends in the catch and a null result instead of reaching the
            // caller.
            try
            {
                // First check if encrypted...
                if (MbusHelper.IsPayloadEncrypted(linkHeader, transportHeader))
                {
                    // Encryption is decided from the headers, not from the bytes. keyBytes is
                    // consulted only in this branch, so unencrypted telegrams decode with the
                    // default null key.
                    Logger.Info($"Encrypted data detected... ");
                    Logger.Info($"There's {transportHeader.NbrOfEncryptedBlocks} encrypted blocks of 16 bytes each to decrypt...");

                    if (keyBytes != null)
                    {
                        dataBytes = MbusHelper.DecryptData(dataBytes, keyBytes, linkHeader, transportHeader);
                        // After decryption the payload must start with two 0x2F bytes. A wrong key
                        // or damaged data gives other bytes, and the telegram is dropped with null
                        // rather than parsed. Only offsets 0 and 1 of the decrypted array are
                        // tested.
                        if (!ByteHelper.MatchesSubArray(dataBytes, 0, new byte[] { 0x2F, 0x2F }))
                        {
                            Logger.Warn($"The first decrypted bytes does NOT match the expected pattern... Something failed!");
                            return null;
                        }
                    }
                    else
                    {
                        // Encrypted data is never parsed without a key; the result is null.
                        Logger.Warn($"Ignored decrypt -- missing decryption key!");
                        return null;
                    }
                }

                // Now skip any initial 0x2F bytes...
                int idx = 0;
                // Counts leading 0x2F bytes so that record parsing starts at the first other byte.
                // Example: 2F 2F 04 13 … gives idx = 2, and the copy starts at offset 2. If every
                // byte is 0x2F, idx equals the length and the trimmed array is empty. A null
                // dataBytes fails on Length here and ends in the catch.
                for (; idx < dataBytes.Length; idx++)
                {
                    if (dataBytes[idx] != 0x2F)
                    {
                        break;
                    }
                }
                // The copy is made only when something was skipped. Otherwise the array, decrypted
                // or not, is parsed as it is.
                if (idx != 0)
                {
                    byte[] trimmedDataBytes = new byte[dataBytes.Length - idx];
                    Array.Copy(dataBytes, idx, trimmedDataBytes, 0, trimmedDataBytes.Length);
                    dataBytes = trimmedDataBytes;
                }

                MbusDeviceType deviceType = linkHeader.DeviceType;
                // Records are parsed once here. The same collection goes to the handler and is
                // later stored on the result.
                MbusDatarecordCollection allDataRecords = MbusHelper.ExtractAllDataRecords(dataBytes);
                MbusDeviceBase deviceEventData = null;
                // Dispatch uses the link header's device type only. A handler may return null for
                // versions it does not know, and DecodeDevice passes that null on.
                switch(deviceType)
                {
                    case MbusDeviceType.OTHER:
                        deviceEventData = ProcessDecodedOtherMeterEventData(linkHeader, transportHeader, allDataRecords);
                        break;

                    case MbusDeviceType.ELECTRICITY:
                        deviceEventData = ProcessDecodedElectricityMeterEventData(linkHeader, transportHeader, allDataRecords);
                        break;

                    case MbusDeviceType.AD_CONVERTER:
                        deviceEventData = ProcessDecodedAdConverterEventData(linkHeader, transportHeader, allDataRecords);
                        break;

                    case MbusDeviceType.SMOKE_DETECTOR:
                        deviceEventData = ProcessDecodedSmokeDetectorEventData(linkHeader, transportHeader, allDataRecords);
                        break;

                    case MbusDeviceType.ROOM_SENSOR:
                        deviceEventData = ProcessDecodedRoomSensorEventData(linkHeader, transportHeader, allDataRecords);
                        break;

                    case MbusDeviceType.DOOR_WINDOW:
                        deviceEventData = ProcessDecodedDoorWindowSensorEventData(linkHeader, transportHeader, allDataRecords);
                        break;

                    case MbusDeviceType.LEAKAGE_DETECTOR:
                        deviceEventData = ProcessDecodedLeakageSensorEventData(linkHeader, transportHeader, allDataRecords);
                        break;

                    case MbusDeviceType.CARBON_DIOXIDE:
                        deviceEventData = ProcessDecodedCarbonDioxodeSensorEventData(linkHeader, transportHeader, allDataRecords);
                        break;

                    case MbusDeviceType.ENVIRONMENTAL_SENSOR:
                        deviceEventData = ProcessDecodedEnvironmentalSensorEventData(linkHeader, transportHeader, allDataRecords);
                        break;

                    case MbusDeviceType.RADIO_CONVERTER_METER:
                        deviceEventData = ProcessDecodedRadioConverterMeterEventData(linkHeader, transportHeader, allDataRecords);
                        break;

                    case MbusDeviceType.COM_CONTROLLER:
                        deviceEventData = ProcessDecodedComControllerEventData(linkHeader, transportHeader, allDataRecords);
                        break;

                    case MbusDeviceType.U_REPEATER:
                        deviceEventData = ProcessDecodedUnidirectionalRepeaterEventData(linkHeader, transportHeader, allDataRecords);
                        break;

                    case MbusDeviceType.VOC_SENSOR:
                        deviceEventData = ProcessDecodeVOCSensorEventData(linkHeader, transportHeader, allDataRecords);
                        break;

                    // Device types without a handler are logged and give null.
                    default:
                        Logger.Warn("Unsupported MBUS message type: " + deviceType);
                        break;
                }

                // When a handler returns a device, DecodeDevice sets two things itself. It stores
                // the full record collection, so callers can read records the handler did not map,
                // and it fills Antenna when the handler left it empty.
                if (deviceEventData != null)
                {
                    deviceEventData.AllDataRecords = allDataRecords;

                    // If not retrieved within the specific handler?
                    if (!deviceEventData.Antenna.HasValue)
                    {
                        // Antenna falls back to the value of an 8-bit special supplier information
                        // record, if TryFindRecord returns one. Without such a record, Antenna
                        // stays unset.
                        MbusSpecialSupplierInformation8BitIntegerDatarecord specialSupplierInformation8BitIntegerDatarecord =
                            allDataRecords?.TryFindRecord<MbusSpecialSupplierInformation8BitIntegerDatarecord>();
                        if (specialSupplierInformation8BitIntegerDatarecord != null)
                        {
                            deviceEventData.Antenna = specialSupplierInformation8BitIntegerDatarecord.Value;
                        }
                    }

                    return deviceEventData;
                }
            }
            catch (Exception ex)
            {
                // Logs the manufacturer code and identification number. linkHeader cannot be null
                // here because of the check above the try.
                Logger.Error($"Failed to decode Mbus device '{linkHeader.ManufacturerCode} {linkHeader.IdentificationNumber}'", ex);
            }

            // Reached for an unsupported type, a handler that returned null, or a caught
            // exception.
            return null;
        }

        /// <summary>
        /// Three conditions must all hold: a non-null header, a manufacturer code equal to LAS
        /// ignoring case, and the exact device type. Then the header's Version must equal one entry
        /// of supportedVersions. Example: type RADIO_CONVERTER_METER, version 25 gives false with
        /// {4,5,30,31} and true with {20,21,25}.
        /// </summary>
        private static bool MatchesDevice(MbusLinkHeader linkHeader, MbusDeviceType expectedDeviceType, byte[] supportedVersions)
        {
            if (linkHeader == null || !IsVelsavoManufacturer(linkHeader.ManufacturerCode) || linkHeader.DeviceType != expectedDeviceType)
            {
                return false;
            }

            foreach (byte version in supportedVersions)
            {
                if (linkHeader.Version == version)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries each version in turn against the Article, passing the enum's byte value as the
        /// device type; the first match returns true. A null Article or an empty table gives false.
        /// This method compares no manufacturer code.
        /// </summary>
        private static bool MatchesDevice(Article article, MbusDeviceType expectedDeviceType, byte[] supportedVersions)
        {
            if (article == null)
            {
                return false;
            }

            foreach (byte version in supportedVersions)
            {
                if (article.DoesMatchMbusDevice((byte) expectedDeviceType, version))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null manufacturerCode gives false, because string.Equals with one null and one
        /// non-null argument returns false.
        /// </summary>
        private static bool IsVelsavoManufacturer(string manufacturerCode)
        {
            return string.Equals(manufacturerCode, VelsavoManufacturerCode, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Handles the OTHER device type. Only version 0x14 (decimal 20) is decoded, as a general
        /// pulse counter. A null record collection or any other version gives null.
        /// </summary>
        private static MbusDeviceBase ProcessDecodedOtherMeterEventData(MbusLinkHeader linkHeader,
            MbusTransportHeader transportHeader, MbusDatarecordCollection allDataRecords)
        {
            byte version = linkHeader.Version;

            if (allDataRecords == null)
            {
                return null;
            }

            // The two ports are told apart only by the second argument to FindRecord: the 12-digit
            // BCD dimensionless record (0, 0) for port 1 and (0, 1) for port 2. Both results are
            // dereferenced directly, so both are required. A missing one ends in DecodeDevice's
            // catch.
            if (version == 0x14)
            {
                Logger.Info($"Version indicate that this is a general pulse counter");

                // Number of pulses on port 1
                ulong nbrOfPulses1 = (allDataRecords?.FindRecord<MbusDimensionless12DigitBcdDatarecord>(0, 0)).Value;
                Logger.Info($"Extracted nbrOfPulses (port 1): {nbrOfPulses1}");

                // Number of pulses on port 2
                ulong nbrOfPulses2 = (allDataRecords?.FindRecord<MbusDimensionless12DigitBcdDatarecord>(0, 1)).Value;
                Logger.Info($"Extracted nbrOfPulses (port 2): {nbrOfPulses2}");

                return new MbusGeneralPulseCounter(linkHeader, transportHeader) { NbrOfPulsesOnPort1 = nbrOfPulses1, NbrOfPulsesOnPort2 = nbrOfPulses2 };
            }

            return null;
        }

        /// <summary>
        /// Handles ELECTRICITY. The version tables choose between an optical pulse counter
        /// (versions 10, 11) and a HAN/P1 converter (versions 15, 16), and both also require
        /// manufacturer LAS. Any other telegram of this type gives null.
        /// </summary>
        private static MbusDeviceBase ProcessDecodedElectricityMeterEventData(MbusLinkHeader linkHeader,
            MbusTransportHeader transportHeader, MbusDatarecordCollection allDataRecords)
        {
            byte version = linkHeader.Version;

            Logger.Info($"Processing electricity meter data (version: {version})");

            if (IsMbusOpticalPulseCounter(linkHeader))
            {
                Logger.Info($"Version indicate that this is an optical pulse counter");

                // Number of pulses
                ulong nbrOfPulses = (allDataRecords?.FindRecord<MbusDimensionless12DigitBcdDatarecord>(0, 1)).Value;
                // The pulse count comes from the 12-digit BCD dimensionless record at (0, 1), not
                // (0, 0) as used for the general pulse counter's first port.
                Logger.Info($"Extracted nbrOfPulses: {nbrOfPulses}");

                return new MbusOpticalPulseCounter(linkHeader, transportHeader) { NbrOfPulses = nbrOfPulses };
            }
            else if (IsHanP1Converter(linkHeader))
            {	
                Logger.Info($"Version indicates that this is a HAN/P1 converter");

                // Software version
                ushort softwareVersion = (allDataRecords?.FindRecord<MbusVersion16BitIntegerDatarecord>()).Value;
                Logger.Info($"Extracted software version: {softwareVersion}");

                // Number of OBIS datarecords
                int nbrOfObisDatarecords = allDataRecords.Count - 1; // -1 because the above datarecord is not a OBIS record...
                // Every record except the single 16-bit version record is counted as an OBIS
                // record, so a telegram with 9 records reports 8. No record types are inspected to
                // arrive at this count.
                Logger.Info($"Extracted nbrOfObisDatarecords: {nbrOfObisDatarecords}");

                return new MbusHanP1Converter(linkHeader, transportHeader)
                {
                    SoftwareVersion = softwareVersion,
                    NbrOfObisDatarecords = nbrOfObisDatarecords
                };
            }

            return null;
        }

        /// <summary>
        /// Handles AD_CONVERTER, version 0x01 only; other versions give null. Every field is
        /// optional here: a missing record, or a null collection, yields 0 through ?? 0 instead of
        /// an exception.
        /// </summary>
        private static MbusDeviceBase ProcessDecodedAdConverterEventData(MbusLinkHeader linkHeader,
            MbusTransportHeader transportHeader, MbusDatarecordCollection allDataRecords)
        {
            if (linkHeader.Version == 0x01)
            {
                // Extract
                ushort currentVoltage = allDataRecords?.FindRecord<MbusVoltageDatarecord>()?.Value ?? 0;
                // The maximum and minimum readings use the same voltage record type, told apart by
                // the function field. The current voltage is the record FindRecord returns without
                // one. Each extreme is paired with a duration record: first argument 1 gives hours
                // since the highest, 2 hours since the lowest.
                ushort highestVoltageLast24h = allDataRecords?.FindRecord<MbusVoltageDatarecord>(FunctionFieldType.MaximumValue)?.Value ?? 0;
                byte hoursSinceHighestVoltage = allDataRecords?.FindRecord<MbusDurationDatarecord>(1, 0)?.Value ?? 0;
                ushort lowestVoltageLast24h = allDataRecords?.FindRecord<MbusVoltageDatarecord>(FunctionFieldType.MinimumValue)?.Value ?? 0;
                byte hoursSinceLowestVoltage = allDataRecords?.FindRecord<MbusDurationDatarecord>(2, 0)?.Value ?? 0;

                return new MbusAdConverter(linkHeader, transportHeader)
                {
                    CurrentVoltage = currentVoltage,
                    HighestVoltageLast24h = highestVoltageLast24h,
                    HoursSinceHighestVoltage = hoursSinceHighestVoltage,
                    LowestVoltageLast24h = lowestVoltageLast24h,
                    HoursSinceLowestVoltage = hoursSinceLowestVoltage                    
                };
            }
            return null;
        }

        private static MbusDeviceBase ProcessDecodedSmokeDetectorEventData(MbusLinkHeader linkHeader,
            MbusTransportHeader transportHeader, MbusDatarecordCollection allDataRecords)
        {
            // Handles SMOKE_DETECTOR. The version alone picks the layout: below 0x0A (decimal 10)
            // the old single-record form, and 0x0A or above the second generation.
            byte version = linkHeader.Version;

            Logger.Info($"Processing smoke-detector data (version: {version})");

            // Handle software versions from 1 up to... ???, exclusive (as of 2020-06-08 - there exists 3 versions: 1-3)
            // Handle software versions from 10 (hex) up to ..., exclusive (as of 2020-03-11 - there exists 2 versions: A-B)
            if (version < 0x0A) // Old SMK hw?
            {
                // Old layout: one required 16-bit error message record carries the whole status
                // bitmask.
                Logger.Info("Processing as 'old' Smoke");

                // Status bitmask
                ushort statusBitmask = (allDataRecords?.FindRecord<MbusErrorMessage16BitIntegerDatarecord>()).ErrorMessage;
                Logger.Info($"Extracted Status bitmask: {statusBitmask}");

                return new MbusSmokeDetector(linkHeader, transportHeader) { StatusBitmask = statusBitmask };
            }
            else // New SMK2 hw
            {
                Logger.Info("Processing as Smoke gen2");

                // Standardized DRH300, OMS Spec vol 2. 13.1 page 154.
                MbusOmsGroupDatarecord.DeviceStatusSmokeAlarm deviceStatus = allDataRecords?.FindRecord<MbusOmsGroupDatarecord.DeviceStatusSmokeAlarm>();
                // Second-generation layout: all nine records are required and dereferenced below,
                // so a missing one ends in DecodeDevice's catch. Records of one type are told
                // apart by the second argument. For 16-bit dimensionless records, (0, 0) is hours
                // until the next test, (0, 1) hours since the last test and (0, 2) sensitivity.
                // For voltage, (0, 0) is the radio and (0, 1) the smoke detector.
                MbusDimensionless16BitIntegerDatarecord nbrOfHoursUntilNextTest = allDataRecords?.FindRecord<MbusDimensionless16BitIntegerDatarecord>(0, 0);
                MbusDimensionless16BitIntegerDatarecord nbrOfHoursSinceLastTest = allDataRecords?.FindRecord<MbusDimensionless16BitIntegerDatarecord>(0, 1);
                MbusVoltageDatarecord radioVoltage = allDataRecords?.FindRecord<MbusVoltageDatarecord>(0, 0);
                MbusVoltageDatarecord smokeDetectorVoltage = allDataRecords?.FindRecord<MbusVoltageDatarecord>(0, 1);
                MbusOnTimeDatarecord nbrOfDaysMounted = allDataRecords?.FindRecord<MbusOnTimeDatarecord>(0, 0);
                MbusDimensionless16BitIntegerDatarecord lastMeasuredSensitivitySmokeLevel = allDataRecords?.FindRecord<MbusDimensionless16BitIntegerDatarecord>(0, 2);
                MbusOmsGroupDatarecord.NbrOfFunctionTests nbrOfFunctionTests = allDataRecords?.FindRecord<MbusOmsGroupDatarecord.NbrOfFunctionTests>();
                MbusOmsGroupDatarecord.NbrOfAlarms nbrOfAlarms = allDataRecords?.FindRecord<MbusOmsGroupDatarecord.NbrOfAlarms>();

                // NOTE: there's some added (optional) device specific data...
                ushort? adcBatteryRadio = null;
                ushort? adcMicrophone = null;
                // The optional ADC values reuse the voltage record type at second arguments 2 and
                // 3, after the two required voltages at 0 and 1.
                MbusVoltageDatarecord adcBatteryRadioRecord = allDataRecords?.TryFindRecord<MbusVoltageDatarecord>(0, 2);
                MbusVoltageDatarecord adcMicrophoneRecord = allDataRecords?.TryFindRecord<MbusVoltageDatarecord>(0, 3);
                // Both ADC values are taken only when both records exist. If just one is present,
                // both stay null.
                if (adcBatteryRadioRecord != null && adcMicrophoneRecord != null)
                {
                    adcBatteryRadio = adcBatteryRadioRecord.Voltage;
                    adcMicrophone = adcMicrophoneRecord.Voltage;
                }

                return new MbusSmokeDetectorSMK2(linkHeader, transportHeader)
                {
                    DeviceStatusSmokeAlarm = deviceStatus.Value,
                    NbrOfHoursUntilNextTest = nbrOfHoursUntilNextTest.Value,
                    NbrOfHoursSinceLastTest = nbrOfHoursSinceLastTest.Value,
                    RadioVoltage = radioVoltage.Voltage,
                    SmokeDetectorVoltage = smokeDetectorVoltage.Voltage,
                    NbrOfDaysMounted = nbrOfDaysMounted.Value,
                    LastMeasuredSensitivitySmokeLevel = lastMeasuredSensitivitySmokeLevel.Value,
                    NbrOfFunctionTests = nbrOfFunctionTests.Value,
                    NbrOfAlarms = nbrOfAlarms.Value,
                    AdcBatteryRadio = adcBatteryRadio,
                    AdcMicrophone = adcMicrophone
                };
            }
        }

        /// <summary>
        /// Handles ROOM_SENSOR with no version check. Every value comes through TryFindRecord, so a
        /// missing record leaves its property null. A sensor is returned even when the collection
        /// is null.
        /// </summary>
        private static MbusDeviceBase ProcessDecodedRoomSensorEventData(MbusLinkHeader linkHeader,
            MbusTransportHeader transportHeader, MbusDatarecordCollection allDataRecords)
        {
            Logger.Info($"Processing room-sensor data");

            double? temperature = null;
            MbusExternalTemperatureDatarecord temperatureRecord = allDataRecords?.TryFindRecord<MbusExternalTemperatureDatarecord>(0, 0);
            if (temperatureRecord != null)
            {
                temperature = temperatureRecord.Temperature;
                Logger.Info($"Extracted temp: {temperature}");
            }

            double? humidity = null;
            // Humidity prefers the 16-bit record. The 8-bit record is looked up only when no
            // 16-bit value was found.
            MbusRelativeHumidity16BitIntegerDatarecord humidity16BitRecord = allDataRecords?.TryFindRecord<MbusRelativeHumidity16BitIntegerDatarecord>(0);
            if (humidity16BitRecord != null)
            {
                humidity = humidity16BitRecord.RelativeHumidity;
                Logger.Info($"Extracted 16-bit humidity: {humidity}");
            }

            if (!humidity.HasValue)
            {
                MbusRelativeHumidity8BitIntegerDatarecord humidity8BitRecord = allDataRecords?.TryFindRecord<MbusRelativeHumidity8BitIntegerDatarecord>(0);
                if (humidity8BitRecord != null)
                {
                    humidity = humidity8BitRecord.RelativeHumidity;
                    Logger.Info($"Extracted 8-bit humidity: {humidity}");
                }
            }

            ushort? voltage = null;
            ushort? sabotageAdcMeasured = null;
            ushort? sabotageAdcCalculated = null;

            MbusVoltageDatarecord voltageRecord = allDataRecords?.TryFindRecord<MbusVoltageDatarecord>(0);
            if (voltageRecord != null)
            {
                voltage = voltageRecord.Voltage;
                Logger.Info($"Extracted Voltage: {voltage}");
            }

            // The two sabotage ADC values are 16-bit special supplier information records,
            // selected by second argument 1 (measured) and 2 (calculated).
            MbusSpecialSupplierInformation16BitIntegerDatarecord sabotageAdcMeasuredRecord = allDataRecords?
                                        .TryFindRecord<MbusSpecialSupplierInformation16BitIntegerDatarecord>(0, 1);
            if (sabotageAdcMeasuredRecord != null)
            {
                sabotageAdcMeasured = sabotageAdcMeasuredRecord.Value;
                Logger.Info($"Extracted sabotage ADC measured: {sabotageAdcMeasured}");
            }

            MbusSpecialSupplierInformation16BitIntegerDatarecord sabotageAdcCalculatedRecord = allDataRecords?
                                        .TryFindRecord<MbusSpecialSupplierInformation16BitIntegerDatarecord>(0, 2);
            if (sabotageAdcCalculatedRecord != null)
            {
                sabotageAdcCalculated = sabotageAdcCalculatedRecord.Value;
                Logger.Info($"Extracted sabotage ADC calculated: {sabotageAdcCalculated}");
            }

            return new MbusRoomSensor(linkHeader, transportHeader)
            {
                Temperature = temperature,
                Humidity = humidity,
                Voltage = voltage,
                SabotageAdcMeasured = sabotageAdcMeasured,
                SabotageAdcCalculated = sabotageAdcCalculated
            };
        }

        /// <summary>
        /// Handles DOOR_WINDOW. When the transport header is a long header, its version overrides
        /// the link header's version for dispatch; with a short header, the link header's version
        /// applies.
        /// </summary>
        private static MbusDeviceBase ProcessDecodedDoorWindowSensorEventData(MbusLinkHeader linkHeader,
            MbusTransportHeader transportHeader, MbusDatarecordCollection allDataRecords)
        {
            byte version = linkHeader.Version;

            if (transportHeader is MbusLongTransportHeader longTransportHeader)
            {
                version = longTransportHeader.Version;
            }

            Logger.Info($"Processing door/window sensor data (version: {version})");

            // 0x07 decodes a door/window monitor, and 0x14 or 0x15 (decimal 20, 21) a dry contact
            // sensor. Any other version leaves the switch and gives null.
            switch(version)
            {
                // Door window device
                case 0x07:
                    {
                        // According to the "162168_en.pdf" do/win manual...
                        MbusDigitalInputDatarecord digitalInputRecord = allDataRecords?.FindRecord<MbusDigitalInputDatarecord>(0, 0);
                        // All four records are required. The two opening counters share the
                        // 12-digit BCD type and differ by the second argument: 0 for the internal
                        // magnet, 1 for the external cable.
                        MbusErrorMessage16BitIntegerDatarecord errorMessageRecord = allDataRecords?.FindRecord<MbusErrorMessage16BitIntegerDatarecord>(0);
                        MbusDimensionless12DigitBcdDatarecord internalMagnetOpeningsRecord = allDataRecords?.FindRecord<MbusDimensionless12DigitBcdDatarecord>(0, 0);
                        MbusDimensionless12DigitBcdDatarecord externalCableOpeningsRecord = allDataRecords?.FindRecord<MbusDimensionless12DigitBcdDatarecord>(0, 1);
                        return new MbusDoorWindowMonitoringDevice(linkHeader, transportHeader)
                        {
                            DigitalInputValue = digitalInputRecord.Value,
                            ErrorFlags = errorMessageRecord.Value,
                            TotalNbrOfOpeningsWithInternalMagnet = internalMagnetOpeningsRecord.Value,
                            TotalNbrOfOpeningsWithExternalCable = externalCableOpeningsRecord.Value
                        };   
                    }

                // Dry Contact device
                case 0x14:
                case 0x15:
                    {
                        // According to the "162168_en.pdf" do/win manual...
                        MbusDigitalInputDatarecord digitalInputRecord = allDataRecords?.FindRecord<MbusDigitalInputDatarecord>(0, 0);
                        // The dry contact reads the same digital input and error records as the
                        // door/window case, but no opening counters.
                        MbusErrorMessage16BitIntegerDatarecord errorMessageRecord = allDataRecords?.FindRecord<MbusErrorMessage16BitIntegerDatarecord>(0);
                        return new MbusDryContactSensor(linkHeader, transportHeader)
                        {
                            DigitalInputValue = digitalInputRecord.Value,
                            ErrorFlags = errorMessageRecord.Value
                        };
                    }
            }

            return null;
        }

        /// <summary>
        /// Handles LEAKAGE_DETECTOR with no version check. Both records are required, so a telegram
        /// lacking either ends in DecodeDevice's catch.
        /// </summary>
        private static MbusDeviceBase ProcessDecodedLeakageSensorEventData(MbusLinkHeader linkHeader,
            MbusTransportHeader transportHeader, MbusDatarecordCollection allDataRecords)
        {
            Logger.Info($"Processing leakage-sensor data");

            // According to the "3048423_en.pdf" leakage-sensor-probe manual...
            MbusDigitalInputDatarecord digitalInputRecord = allDataRecords?.FindRecord<MbusDigitalInputDatarecord>(0, 0);
            MbusErrorMessage16BitIntegerDatarecord errorMessageRecord = allDataRecords?.FindRecord<MbusErrorMessage16BitIntegerDatarecord>(0);
            return new MbusLeakageSensor(linkHeader, transportHeader)
            {
                DigitalInputMask = digitalInputRecord.DigitalInputMask,                
                ErrorMessageMask = errorMessageRecord.ErrorMessage
            };
        }

        /// <summary>
        /// Handles VOC_SENSOR. Temperature, 16-bit humidity and the 16-bit dimensionless VOC value
        /// are required. The on-time and total operating time day counts are optional and stay null
        /// when absent.
        /// </summary>
        private static MbusDeviceBase ProcessDecodeVOCSensorEventData(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader, MbusDatarecordCollection allDataRecords)
        {
            Logger.Info($"Processing VOC-sensor data");

            MbusExternalTemperatureDatarecord temperatureRecord = allDataRecords?.FindRecord<MbusExternalTemperatureDatarecord>(0, 0);            
            MbusRelativeHumidity16BitIntegerDatarecord humidityRecord = allDataRecords?.FindRecord<MbusRelativeHumidity16BitIntegerDatarecord>(0, 0);
            MbusDimensionless16BitIntegerDatarecord vocRecord = allDataRecords?.FindRecord<MbusDimensionless16BitIntegerDatarecord>(0, 0);

            ushort? onTimeDays = null;
            MbusOnTimeDatarecord onTimeRecord = allDataRecords?.TryFindRecord<MbusOnTimeDatarecord>(0, 0);
            if (onTimeRecord != null)
            {
                onTimeDays = onTimeRecord.Days;
                Logger.Info($"Extracted OnTimeDays: {onTimeDays}");
            }

            ushort? totalOperatingTimeDays = null;
            MbusTotalOperatingTimeDatarecord totalOperatingTimeRecord = allDataRecords?.TryFindRecord<MbusTotalOperatingTimeDatarecord>(0, 0);
            if (totalOperatingTimeRecord != null)
            {
                totalOperatingTimeDays = totalOperatingTimeRecord.Days;
                Logger.Info($"Extracted TotalOperatingTimeDays: {totalOperatingTimeDays}");
            }

            return new MbusVocSensor(linkHeader, transportHeader)
            {
                Temperature = temperatureRecord.Temperature,
                Humidity = humidityRecord.RelativeHumidity,
                Voc = vocRecord.Value,
                OnTimeDays = onTimeDays,
                TotalOperatingTimeDays = totalOperatingTimeDays
            };
        }

        /// <summary>
        /// Handles CARBON_DIOXIDE. It reads the same required temperature and humidity records as
        /// the VOC handler. The CO2 value comes from the 16-bit dimensionless record at (0, 0), the
        /// position the VOC handler reads as VOC.
        /// </summary>
        private static MbusDeviceBase ProcessDecodedCarbonDioxodeSensorEventData(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader, MbusDatarecordCollection allDataRecords)
        {
            Logger.Info($"Processing CO2-sensor data");

            MbusExternalTemperatureDatarecord temperatureRecord = allDataRecords?.FindRecord<MbusExternalTemperatureDatarecord>(0, 0);
            MbusRelativeHumidity16BitIntegerDatarecord humidityRecord = allDataRecords?.FindRecord<MbusRelativeHumidity16BitIntegerDatarecord>(0, 0);
            MbusDimensionless16BitIntegerDatarecord co2Record = allDataRecords?.FindRecord<MbusDimensionless16BitIntegerDatarecord>(0, 0);

            return new MbusCarbonDioxideSensor(linkHeader, transportHeader)
            {
                Temperature = temperatureRecord.Temperature,
                Humidity = humidityRecord.RelativeHumidity,
                CarbonDioxide = co2Record.Value
            };
        }

        /// <summary>
        /// Handles ENVIRONMENTAL_SENSOR. Temperature, humidity and digital input are required. CO2,
        /// its serial number, radon and pressure are optional and become null when their record is
        /// missing.
        /// </summary>
        private static MbusDeviceBase ProcessDecodedEnvironmentalSensorEventData(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader, MbusDatarecordCollection allDataRecords)
        {
            Logger.Info($"Processing Environmental-sensor data");

            MbusExternalTemperatureDatarecord temperatureRecord = allDataRecords?.FindRecord<MbusExternalTemperatureDatarecord>(0, 0);
            MbusRelativeHumidity16BitIntegerDatarecord humidityRecord = allDataRecords?.FindRecord<MbusRelativeHumidity16BitIntegerDatarecord>(0, 0);
            MbusDigitalInputDatarecord digitalInputRecord = allDataRecords?.FindRecord<MbusDigitalInputDatarecord>(0, 0);

            // CO2 and radon share the 16-bit dimensionless type, at second arguments 0 and 2. The
            // serial number is the 32-bit dimensionless record at (0, 0).
            MbusDimensionless16BitIntegerDatarecord co2Record = allDataRecords?.TryFindRecord<MbusDimensionless16BitIntegerDatarecord>(0, 0);
            MbusDimensionless32BitIntegerDatarecord co2SerialNumberRecord = allDataRecords?.TryFindRecord<MbusDimensionless32BitIntegerDatarecord>(0, 0);
            MbusDimensionless16BitIntegerDatarecord radonRecord = allDataRecords?.TryFindRecord<MbusDimensionless16BitIntegerDatarecord>(0, 2);
            MbusPressureDatarecord pressureRecord = allDataRecords?.TryFindRecord<MbusPressureDatarecord>();

            return new MbusEnvironmentalSensor(linkHeader, transportHeader)
            {
                Temperature = temperatureRecord.Temperature,
                Humidity = humidityRecord.RelativeHumidity,
                CarbonDioxide = co2Record?.Value,
                CarbonDioxideSerialNumber = co2SerialNumberRecord?.Value,
                Radon = radonRecord?.Value,
                Pressure = pressureRecord?.Value,
                DigitalInputValue = digitalInputRecord.Value
            };
        }

        /// <summary>
        /// Handles RADIO_CONVERTER_METER, which covers three device kinds; non-LAS manufacturers
        /// give null. The checks run in order: M-Bus master versions (4, 5, 30, 31), then version
        /// 0x0A (decimal 10) as an outdoor pulse counter, then Modbus master versions (20, 21, 25).
        /// Anything else gives null.
        /// </summary>
        private static MbusDeviceBase ProcessDecodedRadioConverterMeterEventData(MbusLinkHeader linkHeader,
            MbusTransportHeader transportHeader, MbusDatarecordCollection allDataRecords)
        {
            Logger.Info("Processing radio converter meter data");

            if (!IsVelsavoManufacturer(linkHeader.ManufacturerCode))
            {
                return null;
            }

            byte version = linkHeader.Version;

            if (IsMbusMaster(linkHeader))
            {
                Logger.Info("A nice MBUS master!?");

                // Extract bus current in mA
                MbusBusCurrentDatarecord busCurrent = allDataRecords?.TryFindRecord<MbusBusCurrentDatarecord>(0);

                // Error flags: 
                // 0x0001 = Message Buffer Full;
                // 0x0002 = Error? (unspecified...)
                // 0x0004 = Bus overload
                // 0x0008 = Device without responsee found
                // 0x0010 = ??? (see wMBus description)
                // 0x0020 = Version number change
                // 0x0040 = Multiple devices with same key
                // 0x0080 = Counter overflow ???
                // 0x0100 = Counter compression
                // 0x0200 = System timegap
                // 0x0400 = Wrap-around alarm
                // 0x0800 = Temp./super-cap too low
                MbusErrorMessage8BitIntegerDatarecord errorFlagsRecord8Bits = allDataRecords?.TryFindRecord<MbusErrorMessage8BitIntegerDatarecord>(0, 0);
                // Every master field is optional: each record comes through TryFindRecord and maps
                // to a nullable property via ?., so a sparse telegram still yields a master. The
                // 16-bit dimensionless records are told apart by arguments: (1) maximum supported
                // meters, (0) meters found, (0, 1) meters without response, (0, 2) overloads in 24
                // h, (0, 3) minutes to the next bus scan.
                MbusDimensionless16BitIntegerDatarecord nbrOfOverloadsLast24h = allDataRecords?.TryFindRecord<MbusDimensionless16BitIntegerDatarecord>(0, 2);
                MbusDimensionless16BitIntegerDatarecord maxSupportedMeters = allDataRecords?.TryFindRecord<MbusDimensionless16BitIntegerDatarecord>(1);
                MbusDimensionless16BitIntegerDatarecord nbrOfMetersFoundOnBus = allDataRecords?.TryFindRecord<MbusDimensionless16BitIntegerDatarecord>(0);
                MbusDimensionless16BitIntegerDatarecord nbrOfMetersWithoutResponseOnLastRequest = allDataRecords?.TryFindRecord<MbusDimensionless16BitIntegerDatarecord>(0, 1);

                // PowerToDevice is the voltage record selected with first argument 0.
                MbusVoltageDatarecord powerToDevice = allDataRecords?.TryFindRecord<MbusVoltageDatarecord>(0);
                MbusDimensionless16BitIntegerDatarecord minutesUntilNewBusScan = allDataRecords?.TryFindRecord<MbusDimensionless16BitIntegerDatarecord>(0, 3);
                MbusVersion16BitIntegerDatarecord versionRecord = allDataRecords?.TryFindRecord<MbusVersion16BitIntegerDatarecord>();
                MbusVersionTextDatarecord releaseRecord = allDataRecords?.TryFindRecord<MbusVersionTextDatarecord>();

                // ErrorFlags carries the raw 8-bit error record, so individual bits are left for
                // users of MbusMaster to test.
                return new MbusMaster(linkHeader, transportHeader)
                {
                    UsedBusCurrent = busCurrent?.Current,
                    // Skip: 0x01 Message Buffer Full
                    // Skip: 0x02 System Error
                    ErrorFlags = errorFlagsRecord8Bits?.ErrorMessage,
                    NbrOfOverloadsLast24h = nbrOfOverloadsLast24h?.Value,
                    // Skip: 0x08 Device without responsee found
                    // Skip: 0x10 Timeout ??? (see wMBus description)
                    // Skip: 0x20 Version number change
                    // Skip: 0x40 Multiple devices with same key
                    // Skip: 0x80 Counter overflow ???
                    // Skip: 0x100 Counter compression
                    // Skip: 0x200 System timegap
                    // Skip: 0x400 Wrap-around alarm
                    // Skip: 0x800 Super-cap too low
                    MaxSupportedMeters = maxSupportedMeters?.Value,
                    NbrOfMetersFoundOnBus = nbrOfMetersFoundOnBus?.Value,
                    NbrOfMetersWithoutResponseOnLastRequest = nbrOfMetersWithoutResponseOnLastRequest?.Value,

                    PowerToDevice = powerToDevice?.Voltage,
                    MinutesUntilNewBusScan = minutesUntilNewBusScan?.Value,
                    SvnVersion = versionRecord?.Version,
                    ReleaseVersion = releaseRecord?.Text
                };
            }
            else if (version == 0x0A)
            {
                // Extract
                DateTime currentTime = (allDataRecords?.FindRecord<MbusDateTimeFormatFDatarecord>()).DateTime;
                Logger.Info($"Extracted current time: {currentTime}");

                // The current time above is dereferenced without a check and is therefore
                // required. The pulse total prefers the 32-bit dimensionless record and falls back
                // to the 64-bit one, either widened to ulong. With neither present, the exception
                // below is caught by DecodeDevice, which returns null.
                ulong nbrOfPulses = 0;
                MbusDimensionless32BitIntegerDatarecord nbrOfPulses3Bytes = allDataRecords?.TryFindRecord<MbusDimensionless32BitIntegerDatarecord>();
                MbusDimensionless64BitIntegerDatarecord nbrOfPulses7Bytes = allDataRecords?.TryFindRecord<MbusDimensionless64BitIntegerDatarecord>();
                if (nbrOfPulses3Bytes != null)
                {
                    nbrOfPulses = nbrOfPulses3Bytes.Value;
                }
                else if (nbrOfPulses7Bytes != null)
                {
                    nbrOfPulses = nbrOfPulses7Bytes.Value;
                }
                else
                {
                    throw new Exception("Missing datarecord for nbrOfPulses");
                }

                Logger.Info($"Extracted nbrOfPulses: {nbrOfPulses}");

                // The error flags default to 0 when no 16-bit error record is sent.
                ushort errorFlags = 0;
                MbusErrorMessage16BitIntegerDatarecord errorFlagsRecord = allDataRecords?.TryFindRecord<MbusErrorMessage16BitIntegerDatarecord>();
                if (errorFlagsRecord != null)
                {
                    errorFlags = errorFlagsRecord.Value;
                    Logger.Info($"Extracted error flags: {errorFlags}");
                }

                // Storage #1
                MbusOutdoorPulseCounter.Storage dueDate0 = null;
                // Three stored readings follow, selected by first argument 1, 2 and 3 and kept as
                // DueDate0, DueDate1 and DueDate2. Each needs both its 32-bit pulse count and its
                // Format F time. If either is missing, that storage stays null while the others
                // are still filled.
                MbusDimensionless32BitIntegerDatarecord dueDate0NbrOfPulses = allDataRecords?.TryFindRecord<MbusDimensionless32BitIntegerDatarecord>(1);
                MbusDateTimeFormatFDatarecord dueDate0DateTime = allDataRecords?.TryFindRecord<MbusDateTimeFormatFDatarecord>(1);
                if (dueDate0NbrOfPulses != null && dueDate0DateTime != null)
                {
                    uint value = dueDate0NbrOfPulses.Value;
                    DateTime dt = dueDate0DateTime.DateTime;
                    Logger.Info($"Extracted dueDate(0) nbrOfPulses: {value}");
                    Logger.Info($"Extracted dueDate(0) time: {dt}");
                    dueDate0 = new MbusOutdoorPulseCounter.Storage { NbrOfPulses = value, DateTime = dt };
                }

                // Storage #2
                MbusOutdoorPulseCounter.Storage dueDate1 = null;
                MbusDimensionless32BitIntegerDatarecord dueDate1NbrOfPulses = allDataRecords?.TryFindRecord<MbusDimensionless32BitIntegerDatarecord>(2);
                MbusDateTimeFormatFDatarecord dueDate1DateTime = allDataRecords?.TryFindRecord<MbusDateTimeFormatFDatarecord>(2);
                if (dueDate1NbrOfPulses != null && dueDate1DateTime != null)
                {
                    uint value = dueDate1NbrOfPulses.Value;
                    DateTime dt = dueDate1DateTime.DateTime;
                    Logger.Info($"Extracted dueDate(1) nbrOfPulses: {value}");
                    Logger.Info($"Extracted dueDate(1) time: {dt}");
                    dueDate1 = new MbusOutdoorPulseCounter.Storage { NbrOfPulses = value, DateTime = dt };
                }

                // Storage #3
                MbusOutdoorPulseCounter.Storage dueDate2 = null;
                MbusDimensionless32BitIntegerDatarecord dueDate2NbrOfPulses = allDataRecords?.TryFindRecord<MbusDimensionless32BitIntegerDatarecord>(3);
                MbusDateTimeFormatFDatarecord dueDate2DateTime = allDataRecords?.TryFindRecord<MbusDateTimeFormatFDatarecord>(3);
                if (dueDate2NbrOfPulses != null && dueDate2DateTime != null)
                {
                    uint value = dueDate2NbrOfPulses.Value;
                    DateTime dt = dueDate2DateTime.DateTime;
                    Logger.Info($"Extracted dueDate(2) nbrOfPulses: {value}");
                    Logger.Info($"Extracted dueDate(2) time: {dt}");
                    dueDate2 = new MbusOutdoorPulseCounter.Storage { NbrOfPulses = value, DateTime = dt };
                }

                // Software version
                ushort softwareVersion = (allDataRecords?.FindRecord<MbusVersion16BitIntegerDatarecord>()).Value;
                // The 16-bit version record is required in this branch, unlike in the two master
                // branches.
                Logger.Info($"Extracted software version: {softwareVersion}");

                return new MbusOutdoorPulseCounter(linkHeader, transportHeader)
                {
                    CurrentTime = currentTime,
                    NbrOfPulses = nbrOfPulses,
                    ErrorFlags = errorFlags,
                    DueDate0 = dueDate0,
                    DueDate1 = dueDate1,
                    DueDate2 = dueDate2,
                    SoftwareVersion = softwareVersion
                };
            }
            // Modbus master: every value comes through TryFindRecord with ?., so absent records
            // give null properties. The earlier branches return, so this check runs only when
            // neither the M-Bus master test nor version 0x0A matched.
            if (IsModbusMaster(linkHeader))
            {
                Logger.Info("A nice modbus master!?");

                byte? slaveAddress = allDataRecords?.TryFindRecord<MbusSlaveAddressDatarecord>()?.SlaveAddress;
                Logger.Info($"Extracted slaveAdress: {slaveAddress}");

                // Counts and masks are picked by type and arguments. 32-bit (0, 1) is messages
                // transmitted and (0, 2) messages received. 8-bit (0, 3) is devices without
                // response and (1) used slots. 64-bit (0, 4), (0, 5) and (1, 1) are the masks.
                uint? totalNbrOfMessagesTransmitted = allDataRecords?.TryFindRecord<MbusDimensionless32BitIntegerDatarecord>(0, 1)?.Value;
                Logger.Info($"Total nbr of messages transmitted: {totalNbrOfMessagesTransmitted}");

                uint? totalNbrOfMessagesReceived = allDataRecords?.TryFindRecord<MbusDimensionless32BitIntegerDatarecord>(0, 2)?.Value;
                Logger.Info($"Total nbr of messages received: {totalNbrOfMessagesReceived}");

                byte? nbrOfDevicesWithoutResponse = allDataRecords?.TryFindRecord<MbusDimensionless8BitIntegerDatarecord>( 0, 3)?.Value;
                Logger.Info($"Nbr of devices without response: {nbrOfDevicesWithoutResponse}");

                ulong? packetIndexesWithoutResponseLastMask = allDataRecords?.TryFindRecord<MbusDimensionless64BitIntegerDatarecord>( 0, 4)?.Value;
                Logger.Info($"Packet indexes without response last (mask): {packetIndexesWithoutResponseLastMask}");
                ulong? packetIndexesWithoutResponseEverMask = allDataRecords?.TryFindRecord<MbusDimensionless64BitIntegerDatarecord>( 0, 5)?.Value;
                Logger.Info($"Packet indexes without response ever (mask): {packetIndexesWithoutResponseEverMask}");

                // startRegister, batteryLevel and svnVersion use the record TryFindRecord returns
                // for their type with no arguments.
                ushort? startRegister = allDataRecords?.TryFindRecord<MbusDimensionless16BitIntegerDatarecord>()?.Value;
                Logger.Info($"Extracted startRegister: {startRegister}");

                byte? nbrOfUsedMessageSlots = allDataRecords?.TryFindRecord<MbusDimensionless8BitIntegerDatarecord>( 1)?.Value;
                Logger.Info($"Nbr of used message slots: {nbrOfUsedMessageSlots}");
                ulong? usedMessageSlotIndexesMask = allDataRecords?.TryFindRecord<MbusDimensionless64BitIntegerDatarecord>( 1, 1)?.Value;
                Logger.Info($"Used message slot indexes (mask): {usedMessageSlotIndexesMask}");

                ushort? batteryLevel = allDataRecords?.TryFindRecord<MbusVoltageDatarecord>()?.Value;
                Logger.Info($"Battery level: {batteryLevel}");
                ushort? svnVersion = allDataRecords?.TryFindRecord<MbusVersion16BitIntegerDatarecord>()?.Value;
                Logger.Info($"SVN version: {svnVersion}");

                byte? index = allDataRecords?.TryFindRecord<MbusParameterSetIdentificationDatarecord>()?.Index;
                Logger.Info($"Extracted modbusSettingIndex: {index}");

                ushort? errorFlags = allDataRecords?.TryFindRecord<MbusErrorMessage16BitIntegerDatarecord>()?.ErrorMessage;
                Logger.Info($"Extracted errorFlags: {errorFlags}");

                byte[] receivedPacketFromSlave = allDataRecords?.TryFindRecord<MbusManufacturerSpecificProtocolDatarecord>()?.ManufacturerSpecificProtocol;
                Logger.Info($"Extracted packet from slave: {ByteHelper.BytesToHexString(receivedPacketFromSlave)}");

                // The two byte-sized counts are widened to ushort?, and the HasValue test keeps a
                // missing value null: 5 becomes 5, null stays null.
                return new MbusModbusMaster(linkHeader, transportHeader)
                {
                    SlaveAddress = slaveAddress,
                    TotalNbrOfMessagesTransmitted = totalNbrOfMessagesTransmitted,
                    TotalNbrOfMessagesReceived = totalNbrOfMessagesReceived,
                    NbrOfDevicesWithoutResponse = nbrOfDevicesWithoutResponse.HasValue ? (ushort?)nbrOfDevicesWithoutResponse : null,
                    PacketIndexesWithoutResponseLastMask = packetIndexesWithoutResponseLastMask,
                    PacketIndexesWithoutResponseEverMask = packetIndexesWithoutResponseEverMask,
                    NbrOfUsedMessageSlots = nbrOfUsedMessageSlots.HasValue ? (ushort?)nbrOfUsedMessageSlots : null,
                    UsedMessageSlotIndexesMask = usedMessageSlotIndexesMask,
                    StartRegister = startRegister,
                    BatteryLevel = batteryLevel,
                    SvnVersion = svnVersion,
                    Index = index,
                    ErrorFlags = errorFlags,
                    ReceivedPacketFromSlave = receivedPacketFromSlave
                };
            }

            // Reached for LAS radio converters whose version matches none of the three kinds.
            return null;
        }

        /// <summary>
        /// Handles U_REPEATER with no version check. A null collection gives null before any
        /// lookup, and the version and voltage records are required.
        /// </summary>
        private static MbusDeviceBase ProcessDecodedUnidirectionalRepeaterEventData(MbusLinkHeader linkHeader,
            MbusTransportHeader transportHeader, MbusDatarecordCollection allDataRecords)
        {
            Logger.Info("Processing unidirectional repeater data");                        

            if (allDataRecords == null)
            {
                return null;
            }

            // Extract
            MbusVersion16BitIntegerDatarecord versionRecord = allDataRecords?.FindRecord<MbusVersion16BitIntegerDatarecord>();
            MbusVoltageDatarecord voltage = allDataRecords?.FindRecord<MbusVoltageDatarecord>();
            // The used routing slots prefer the dedicated record type and fall back to the 16-bit
            // dimensionless record at (0, 1). Both derive from AbstractMbus16BitIntegerDatarecord,
            // so the variable can hold either and .Value works for both. If both are missing, the
            // dereference below ends in DecodeDevice's catch.
            AbstractMbus16BitIntegerDatarecord nbrOfUsedRoutingSlots = allDataRecords?.TryFindRecord<MbusUsedRoutingSlotsDatarecord>();
            if (nbrOfUsedRoutingSlots == null)
            {
                nbrOfUsedRoutingSlots = allDataRecords?.FindRecord<MbusDimensionless16BitIntegerDatarecord>(0, 1);
            }
            
            return new MbusUnidirectionalRepeater(linkHeader, transportHeader)
            {
                SvnVersion = versionRecord.Version,
                NbrOfUsedRoutingSlots = nbrOfUsedRoutingSlots.Value,
                CurrentBatteryVoltage = voltage.Voltage,
            };
        }

        /// <summary>
        /// Handles COM_CONTROLLER. It makes the repeater's version, voltage and routing-slot
        /// lookups before the version switch, then builds the device according to the link header
        /// version.
        /// </summary>
        private static MbusDeviceBase ProcessDecodedComControllerEventData(MbusLinkHeader linkHeader,
            MbusTransportHeader transportHeader, MbusDatarecordCollection allDataRecords)
        {
            byte version = linkHeader.Version;

            if (allDataRecords == null)
            {
                return null;
            }

            // Extract
            MbusVersion16BitIntegerDatarecord versionRecord = allDataRecords?.FindRecord<MbusVersion16BitIntegerDatarecord>();
            MbusVoltageDatarecord voltage = allDataRecords?.FindRecord<MbusVoltageDatarecord>();
            // Same fallback from the dedicated routing-slot record to the dimensionless (0, 1)
            // record as in the repeater handler.
            AbstractMbus16BitIntegerDatarecord nbrOfUsedRoutingSlots = allDataRecords?.TryFindRecord<MbusUsedRoutingSlotsDatarecord>();
            if (nbrOfUsedRoutingSlots == null)
            {
                nbrOfUsedRoutingSlots = allDataRecords?.FindRecord<MbusDimensionless16BitIntegerDatarecord>(0, 1);
            }

            switch(version)
            {
                // Version 0x0B (decimal 11) carries only the three shared values.
                case 0x0B:
                    return new MbusComController(linkHeader, transportHeader)
                    {
                        SvnVersion = versionRecord.Version,
                        NbrOfUsedRoutingSlots = nbrOfUsedRoutingSlots.Value,
                        CurrentBatteryVoltage = voltage.Voltage
                    };

                // Versions 0x1E and 0x1F (decimal 30, 31) add an MQTT packet count and two
                // optional text fields. These numbers also appear in the M-Bus master table, but
                // that table applies only to RADIO_CONVERTER_METER, so the device type keeps the
                // two apart.
                case 0x1E:
                case 0x1F:
                    {
                        uint? totalNbrOfPacketsTransmittedOverMqtt = null;
                        // The MQTT packet count is the 32-bit dimensionless record with first
                        // argument 0. IMEI and ICCID are data container records with first
                        // arguments 5 and 6. Each stays null if its record is absent.
                        MbusDimensionless32BitIntegerDatarecord totalNbrOfPacketsTransmittedOverMqttDataRecord = allDataRecords?.TryFindRecord<MbusDimensionless32BitIntegerDatarecord>(0);
                        if (totalNbrOfPacketsTransmittedOverMqttDataRecord != null)
                        {
                            totalNbrOfPacketsTransmittedOverMqtt = totalNbrOfPacketsTransmittedOverMqttDataRecord.Value;
                        }

                        string imei = null;
                        MbusDataContainerDatarecord imeiRecord = allDataRecords?.TryFindRecord<MbusDataContainerDatarecord>(5);
                        if (imeiRecord != null)
                        {
                            imei = imeiRecord.Text;
                        }

                        string iccid = null;
                        MbusDataContainerDatarecord iccidRecord = allDataRecords?.TryFindRecord<MbusDataContainerDatarecord>(6);
                        if (iccidRecord != null)
                        {
                            iccid = iccidRecord.Text;
                        }

                        return new MbusComController(linkHeader, transportHeader)
                        {
                            TotalNbrOfPacketsTransmittedOverMqtt = totalNbrOfPacketsTransmittedOverMqtt,
                            SvnVersion = versionRecord.Version,
                            NbrOfUsedRoutingSlots = nbrOfUsedRoutingSlots.Value,
                            CurrentBatteryVoltage = voltage.Voltage,
                            Imei = imei,
                            Iccid = iccid
                        };
                    }

                // Other versions give null, although the shared records were already read. If one
                // of those required records is missing, decoding fails before this point and ends
                // in DecodeDevice's catch.
                default:
                    return null;
            }
        }
    }
}
