/*
 * Exercises the M-Bus and mioty device decoders end to end. Hex strings become wireless M-Bus
 * frames by getting a length byte in front and passing through WmbusPacketizer, and the resulting
 * link header, transport header and payload go to MbusDeviceFactory, optionally with an AES key.
 * Some M-Bus cases instead build a device directly from a frame's headers and set its readings by
 * hand, so that only its validation is tested. For mioty, a blueprint is generated from a JSON
 * template in which each field names one of six fixed components, and MiotyDeviceFactory decodes
 * uplink bytes against it. Logs and test results are always read after Validate has run.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Velsavo.Devices;
using Velsavo.Devices.MbusDevices;
using Velsavo.Devices.MiotyDevices;
using Velsavo.Mbus;
using Velsavo.Mbus.Models;
using Velsavo.Mioty;
using Velsavo.Mioty.Models;
using Article = Velsavo.Online.Models.Article;
using Xunit;

namespace Velsavo.Tests
{
    public class DevicesTests
    {
        // Room sensor LAS 12345678, version 1: 21.5 °C, 45.5 %, 3300 mV
        private const string RoomRecords = "02 65 6608 02 FB1A C701 02 FD46 E40C";

        /// <summary>
        /// The spaces are only for reading and are stripped first, because Convert.FromHexString
        /// needs an unbroken, even count of hex digits.
        /// </summary>
        private static byte[] Hex(string hex) => Convert.FromHexString(hex.Replace(" ", ""));

        private static WmbusPacket Frame(string header, string records)
        {
            var body = Hex(header).Concat(Hex(records)).ToArray();
            // The leading byte counts everything after it: the 14-byte header plus the 14 bytes of
            // RoomRecords gives 28, so the prefix is 0x1C.
            return new WmbusPacketizer().ProcessPacket(new[] { (byte)body.Length }.Concat(body).ToArray());
        }

        /// <summary>
        /// The key is passed straight through, and the encrypted test shows that a missing or wrong
        /// key yields null rather than an exception.
        /// </summary>
        private static MbusDeviceBase Decode(WmbusPacket packet, byte[] key = null) =>
            MbusDeviceFactory.DecodeDevice(packet.LinkHeader, packet.TransportHeader, packet.PayloadBytes, key);

        /// <summary>
        /// The identification 78563412 is stored least significant byte first, so it reads back as
        /// 12345678, followed by version 01, type 1B, access number 01, status 00 and configuration
        /// 0000.
        /// </summary>
        private static MbusDeviceBase RoomSensor(string records) => Decode(Frame("44 3330 78563412 01 1B 7A 01 00 0000", records));

        // --- M-Bus devices ---

        [Fact]
        public void MbusRoomSensorFrameIsDecodedAndPassesItsTest()
        {
            // Each record value is little-endian. For example, 6608 is 0x0866 = 2150, shown as
            // 21.5 C, and E40C is 0x0CE4 = 3300 mV.
            var device = Assert.IsType<MbusRoomSensor>(RoomSensor(RoomRecords));

            Assert.True(device.Validate());
            Assert.Equal(new[] { "Temperature 21.5 C", "Humidity 45.5 %", "Voltage 3300 mV" },
                device.GetCurrentTestResults().Select(r => r.ToString()));
            // A passing device leaves GetLogs null, not an empty list.
            Assert.Null(device.GetLogs());
            Assert.Equal("LAS", device.ManufacturerCode);
            Assert.Equal("12345678", device.MbusId);
        }

        [Fact]
        public void MbusEncryptedFrameIsDecodedWithItsKeyOnly()
        {
            // AES-128-CBC (mode 5), IV = manufacturer, id, version, type and 8 times the access number
            var key = Hex("000102030405060708090A0B0C0D0E0F");
            var iv = Hex("3330 78563412 01 1B 0303030303030303");
            using var aes = Aes.Create();
            aes.Key = key;
            // 2F2F plus the 14 record bytes make exactly one 16-byte block, which PaddingMode.None
            // requires, and the frame then carries only ciphertext.
            var encrypted = Convert.ToHexString(aes.EncryptCbc(Hex("2F2F " + RoomRecords), iv, PaddingMode.None));
            // Access number 03 matches the 03 bytes repeated in the IV. Configuration 1005, read
            // least significant byte first, is 0x0510, whose high byte 05 is the mode named above.
            var packet = Frame("44 3330 78563412 01 1B 7A 03 00 1005", encrypted);

            var device = Assert.IsType<MbusRoomSensor>(Decode(packet, key));
            Assert.True(device.Validate());
            Assert.Equal(21.5, device.Temperature);
            // Without a key, or with a different one, decoding gives null rather than throwing.
            Assert.Null(Decode(packet));
            Assert.Null(Decode(packet, Hex("0F0E0D0C0B0A09080706050403020100")));
        }

        [Fact]
        public void MbusRoomSensorOutOfRangeOrMissingFailsItsTest()
        {
            // AC0D is 0x0DAC = 3500, that is 35 C, above the 30 C limit named in the single log
            // line.
            var hot = RoomSensor("02 65 AC0D 02 FB1A C701 02 FD46 E40C");
            Assert.False(hot.Validate());
            Assert.Equal("Temperature is OOB. Measured: 35 C, expected: > 15 C and < 30 C", Assert.Single(hot.GetLogs()));

            // DC05 is 0x05DC = 1500, so the lower bound is exclusive, as the log text's "> 15 C"
            // says.
            Assert.False(RoomSensor("02 65 DC05 02 FD46 E40C").Validate()); // exactly 15 °C
            // Humidity and voltage alone still decode to a room sensor, whose only log is the
            // missing temperature.
            var noTemperature = RoomSensor("02 FB1A C701 02 FD46 E40C");
            Assert.False(noTemperature.Validate());
            Assert.Equal("Temperature is missing", Assert.Single(noTemperature.GetLogs()));
            // B70B is 0x0BB7. Humidity is left out here too, yet the only log is the voltage one.
            var lowVoltage = RoomSensor("02 65 6608 02 FD46 B70B"); // 2999 mV
            Assert.False(lowVoltage.Validate());
            Assert.StartsWith("Voltage invalid", Assert.Single(lowVoltage.GetLogs()));
            // sabotage ADC measured (subunit 1) not above calculated (subunit 2) + 30 mV
            var sabotaged = RoomSensor(RoomRecords + " 82 40 FD67 1E03 82 80 40 FD67 0003");
            // Subunit 1 reads 1E03 = 0x031E = 798 mV and subunit 2 reads 0003 = 0x0300 = 768 mV.
            // That is exactly 30 above, not more, so sabotage is reported.
            Assert.False(sabotaged.Validate());
            Assert.StartsWith("Sabotage detected", Assert.Single(sabotaged.GetLogs()));
            // Raising subunit 1 to 1F03 = 799 mV puts it 31 above, and the device passes.
            Assert.True(RoomSensor(RoomRecords + " 82 40 FD67 1F03 82 80 40 FD67 0003").Validate());
        }

        [Fact]
        public void MbusDeviceChecksMatchManufacturerTypeAndVersion()
        {
            // Version byte 14 is hex, that is 20. With type 37, this header counts as a Modbus
            // master and not as an M-Bus master.
            var modbusMaster = Frame("44 3330 01000000 14 37 7A 01 00 0000", "").LinkHeader;
            Assert.True(MbusDeviceFactory.IsModbusMaster(modbusMaster));
            Assert.False(MbusDeviceFactory.IsMbusMaster(modbusMaster));
            Assert.True(MbusDeviceFactory.IsMbusOpticalPulseCounter(Frame("44 3330 01000000 0B 02 7A 01 00 0000", "").LinkHeader));
            // The same type and version under manufacturer 6B2D are rejected, so the manufacturer
            // is part of the match.
            Assert.False(MbusDeviceFactory.IsModbusMaster(Frame("44 6B2D 01000000 14 37 7A 01 00 0000", "").LinkHeader)); // KKK

            // Article ranges are decimal: type 0x02 from 15 to 16 is a HAN P1 converter and not an
            // optical pulse counter, although the header above with type 02 at version 0x0B (11)
            // was one.
            var hanArticle = new Article { DeviceType = 0x02, FromMbusVersion = 15, ToMbusVersion = 16 };
            Assert.True(MbusDeviceFactory.IsHanP1Converter(hanArticle));
            Assert.False(MbusDeviceFactory.IsMbusOpticalPulseCounter(hanArticle));
            Assert.True(MbusDeviceFactory.IsMbusMaster(new Article { DeviceType = 0x37, FromMbusVersion = 4, ToMbusVersion = 4 }));
            Assert.False(MbusDeviceFactory.IsMbusMaster(new Article { DeviceType = 0x37, FromMbusVersion = 6, ToMbusVersion = 9 }));
        }

        [Fact]
        public void MbusAdConverterReadsMaximumAndMinimumAndChecksItsVoltageWindow()
        {
            // current, maximum (function 1), hours since (storage 1), minimum (function 2), hours since (storage 2)
            const string records = " 12 FD46 3408 41 76 05 22 FD46 6C07 81 01 76 03";
            // The current reading D007 is 0x07D0 = 2000 mV, the maximum 3408 is 0x0834 = 2100 and
            // the minimum 6C07 is 0x076C = 1900, which the asserts read back.
            var device = Assert.IsType<MbusAdConverter>(Decode(Frame("44 3330 78563412 01 19 7A 01 00 0000", "02 FD46 D007" + records)));

            Assert.True(device.Validate());
            Assert.Equal((ushort)2100, device.HighestVoltageLast24h);
            Assert.Equal((byte)5, device.HoursSinceHighestVoltage);
            Assert.Equal((ushort)1900, device.LowestVoltageLast24h);
            Assert.Equal((byte)3, device.HoursSinceLowestVoltage);
            // Only the current reading changes, to 3508 = 2101 mV, and that alone makes Validate
            // fail while the stored maximum stays 2100.
            Assert.False(Decode(Frame("44 3330 78563412 01 19 7A 01 00 0000", "02 FD46 3508" + records)).Validate()); // 2101 mV
        }

        [Fact]
        public void MbusSmokeDetectorPcbTestModeComesFromPowerLowStatus()
        {
            // The records are empty, and the smoke alarm status and radio voltage are set by hand,
            // so only the status byte in the transport header differs between cases.
            MbusSmokeDetectorSMK2 Smoke(string status)
            {
                var packet = Frame($"44 3330 78563412 0B 1A 7A 01 {status} 0000", "");
                return new(packet.LinkHeader, packet.TransportHeader) { DeviceStatusSmokeAlarm = 0x000080A0, RadioVoltage = 3000 };
            }

            // Status 04 passes and logs PCB test mode, with the same device status that fails
            // under 80 and 00.
            var pcb = Smoke("04");
            Assert.True(pcb.Validate());
            Assert.Contains("PCB test-mode detected", pcb.GetLogs());
            var pressed = Smoke("80"); // test button, but the device status misses the manual test
            Assert.False(pressed.Validate());
            Assert.StartsWith("Invalid device status smoke alarm", pressed.GetLogs().Last());
            // With this device status, only 04 of the three status bytes passes.
            Assert.False(Smoke("00").Validate());
        }

        [Fact]
        public void MbusMasterFailsOnBusCurrentOverloadOrMissingReference()
        {
            var frame = Frame("44 3330 01000000 04 37 7A 01 00 0000", "");
            // Each case below changes one input from the passing baseline: 4.5 bus current, no
            // error flags and a reference equal to the 8 supported meters.
            MbusMaster Master(double current, byte flags, ushort? reference) => new(frame.LinkHeader, frame.TransportHeader)
            {
                UsedBusCurrent = current, ErrorFlags = flags, MaxSupportedMeters = 8, ValidationReferenceSupportedMeters = reference, SvnVersion = 1234
            };

            Assert.True(Master(4.5, 0, 8).Validate());
            Assert.False(Master(0, 0, 8).Validate());
            // A current of 4.5 passes, but 4.6 fails, and 0 fails as well.
            Assert.False(Master(4.6, 0, 8).Validate());
            // Error flag 0x08 alone is enough to fail.
            Assert.False(Master(2, 0x08, 8).Validate());
            // A missing reference fails, and so does a reference of 16 against 8 supported meters.
            Assert.False(Master(2, 0, null).Validate());
            Assert.False(Master(2, 0, 16).Validate());
        }

        // --- mioty devices ---

        private static MiotyBlueprint Blueprint(string typeEui, params string[] fields) => MiotyHelper.BuildBlueprintFromJson(
            $@"{{ ""version"": ""1"", ""typeEui"": ""{typeEui}"", ""meta"": {{ ""name"": ""sensor"" }},
                ""uplink"": [ {{ ""id"": 1, ""payload"": [ {string.Join(",", fields.Select(f => f.Split(':')).Select(f => $@"{{ ""name"": ""{f[0]}"", ""component"": ""{f[1]}"" }}"))} ] }} ],
                ""component"": {{
                    ""t"": {{ ""size"": 16, ""type"": ""uint"", ""func"": ""$ / 10.0 - 40"", ""unit"": ""C"" }},
                    ""h"": {{ ""size"": 8, ""type"": ""uint"", ""unit"": ""%"" }},
                    ""c"": {{ ""size"": 16, ""type"": ""uint"", ""unit"": ""ppm"" }},
                    ""v"": {{ ""size"": 8, ""type"": ""uint"", ""func"": ""$ / 10.0"", ""unit"": ""V"" }},
                    ""d"": {{ ""size"": 16, ""type"": ""uint"" }},
                    ""b"": {{ ""size"": 1, ""type"": ""bool"" }} }} }}");

        /// <summary>
        /// Each field is written name:component, and its bits follow the previous field's. The CO2
        /// uplink therefore takes 16 + 8 + 16 + 8 bits, which is six bytes.
        /// </summary>
        private static readonly MiotyBlueprint CarbonDioxide = Blueprint("A0412D0920001101", "temp_1:t", "humidity_1:h", "co2_1:c", "batt:v");
        /// <summary>
        /// Six fields take 16 + 8 + 16 + 8 + 1 + 1 = 50 bits, so an uplink needs seven bytes. The
        /// tests' last bytes fit the two flags being the top two bits: 40 means not activated only,
        /// and C0 means both.
        /// </summary>
        private static readonly MiotyBlueprint TemperatureHumidity = Blueprint("A0412D0920001201",
            "temp_1:t", "humidity_1:h", "op_days:d", "batt:v", "sab_detected:b", "device_not_activated:b");

        [Fact]
        public void MiotySensorsAreDecodedWithTheirBlueprintsAndValidated()
        {
            // 21.5 °C, 45 %, 800 ppm, 3.3 V
            var co2 = Assert.IsType<MiotyCarbonDioxideSensor>(MiotyDeviceFactory.DecodeDevice("FCA84A0300001234", Hex("0267 2D 0320 21"), CarbonDioxide));
            // With func $ / 10.0 - 40, 0267 = 615 gives 61.5 - 40 = 21.5 C. 0x2D is 45 %, 0x0320
            // is 800 ppm, and 0x21 = 33 becomes 3.3 V.
            Assert.True(co2.Validate());
            Assert.Equal("FCA84A0300001234", co2.MiotyId);
            // Result labels come from the field names, so co2_1 becomes Co2 1.
            Assert.Equal(new[] { "Temp 1 21.5 C", "Humidity 1 45 %", "Co2 1 800 ppm", "Batt 3.3 V" }, co2.GetCurrentTestResults().Select(r => r.ToString()));

            // 21.5 °C, 45 %, 0 days, 3.3 V, no sabotage, not activated
            var th = Assert.IsType<MiotyTemperatureHumiditySensorDevice>(MiotyDeviceFactory.DecodeDevice("FCA84A0300001235", Hex("0267 2D 0000 21 40"), TemperatureHumidity));
            Assert.True(th.Validate());
            // The third argument is a decimal precision, so rounding error from the scale function
            // does not break the comparison.
            Assert.Equal(21.5, th.Temperature.Value, 3);

            // A blueprint whose type EUI is neither of the two above decodes to null.
            Assert.Null(MiotyDeviceFactory.DecodeDevice("FCA84A0300001236", Hex("0267"), Blueprint("A0412D0920009901", "temp_1:t")));
        }

        [Fact]
        public void MiotyCarbonDioxideSensorOutOfRangeFails()
        {
            bool Valid(string hex) => MiotyDeviceFactory.DecodeDevice("FCA84A0300001234", Hex(hex), CarbonDioxide).Validate();

            // 0226 = 550 gives 15.0 C, and 1E = 30 gives 3.0 V. Both pass, while 0225 (14.9 C) and
            // 1D fail, so unlike the M-Bus room sensor, 15 C is accepted here.
            Assert.True(Valid("0226 0A 0BB8 1E"));   // 15 °C, 10 %, 3000 ppm, 3.0 V
            Assert.False(Valid("0226 0A 0BB9 1E"));  // 3001 ppm
            Assert.False(Valid("0226 0A 0031 1E"));  // 49 ppm
            Assert.False(Valid("0226 0A 0BB8 1D"));  // 2.9 V
            Assert.False(Valid("0225 0A 0BB8 1E"));  // 14.9 °C
            // 0x60 is 96 %, whereas 0x0A = 10 % passed above.
            Assert.False(Valid("0226 60 0BB8 1E"));  // 96 %
        }

        [Fact]
        public void MiotyTemperatureHumiditySensorActivatedSabotagedOrWithoutTemperatureFails()
        {
            MiotyDeviceBase DecodeUplink(string hex, MiotyBlueprint blueprint = null) =>
                MiotyDeviceFactory.DecodeDevice("FCA84A0300001235", Hex(hex), blueprint ?? TemperatureHumidity);

            // The last byte 00 clears device_not_activated, so the sensor reports itself activated
            // and fails.
            var activated = DecodeUplink("0267 2D 0000 21 00");
            Assert.False(activated.Validate());
            Assert.StartsWith("Device activation state invalid", Assert.Single(activated.GetLogs()));
            // C0 sets both flag bits, sab_detected as well as device_not_activated.
            Assert.False(DecodeUplink("0267 2D 0000 21 C0").Validate()); // sabotage
            // 0001 puts one day in op_days, and only zero passes in these cases.
            Assert.False(DecodeUplink("0267 2D 0001 21 40").Validate()); // one operation day
            Assert.False(DecodeUplink("0267 2D 0000 1D 40").Validate()); // 2.9 V

            // Without temp_1, every later field moves up two bytes, so the uplink starts at 2D.
            // The device still decodes but fails with a single log.
            var withoutTemperature = DecodeUplink("2D 0000 21 40", Blueprint("A0412D0920001201",
                "humidity_1:h", "op_days:d", "batt:v", "sab_detected:b", "device_not_activated:b"));
            Assert.False(withoutTemperature.Validate());
            Assert.Equal("Temperature is missing", Assert.Single(withoutTemperature.GetLogs()));

            // a required field missing from the blueprint gives no device
            Assert.Null(DecodeUplink("0267 2D 0000", Blueprint("A0412D0920001201", "temp_1:t", "humidity_1:h", "op_days:d")));
        }
    }
}
