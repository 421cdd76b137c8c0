/*
 * Unit tests for the shared helpers: JSON settings persistence, Modbus request encoding with CRC,
 * the CRC algorithms, blueprint-driven payload decoding, bit reading, file download and storage,
 * and TimeoutGuard. Most checks are pure calculations on fixed inputs. The download test answers
 * its single request from a one-shot TCP listener on loopback with a hand-written HTTP response.
 * Files are written under random names and deleted at the end of their test.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Velsavo.Helpers;
using Velsavo.Mioty;
using Velsavo.Modbus;
using Velsavo.Modbus.Models;
using Velsavo.Utils;
using Xunit;

namespace Velsavo.Tests
{
    public class HelpersTests
    {
        public class Settings
        {
            public string Name { get; set; }
            public int Port { get; set; }
        }

        [Fact]
        public void SettingsAreSavedAndLoadedAsJson()
        {
            // A random file name keeps repeated or parallel runs apart; before anything is saved,
            // LoadSettings returns null.
            var file = "settings-" + Guid.NewGuid().ToString("N") + ".json";
            var manager = new PersistentSettingsManager<Settings>(file, "tests");
            Assert.Null(manager.LoadSettings());

            manager.SaveSettings(new Settings { Name = "station 1", Port = 4711 });
            // A second manager reads the file back, so the check does not depend on state held by
            // the first instance.
            var loaded = new PersistentSettingsManager<Settings>(file, "tests").LoadSettings();

            Assert.Equal("station 1", loaded.Name);
            Assert.Equal(4711, loaded.Port);
            // The file is resolved through GetLocalFilePath with the same folder, not relative to
            // the working directory.
            File.Delete(FileHelper.GetLocalFilePath(file, "tests"));
        }

        [Fact]
        public void ModbusReadRequestIsEncodedWithCrcAndDecodedBack()
        {
            var request = new ModbusRequest { SlaveAddress = 1, FunctionCode = ModbusFunctionCode.ReadHoldingRegisters, StartAddress = 0, Quantity = 10 };

            var bytes = ModbusHelper.EncodeRequest(request, true);

            // Address, function code, start address and quantity (big-endian), then the CRC with
            // its low byte first, as Modbus RTU sends it.
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, bytes);
            var decoded = ModbusHelper.DecodeRequest(bytes, 0, true);
            Assert.Equal(request.SlaveAddress, decoded.SlaveAddress);
            Assert.Equal(request.FunctionCode, decoded.FunctionCode);
            Assert.Equal(request.Quantity, decoded.Quantity);
        }

        [Fact]
        public void ModbusRequestWithBadCrcOrTooShortIsRefused()
        {
            // The last CRC byte is changed by one, four bytes fall short of a whole request, and a
            // quantity of 126 is one above the 125-register read limit of the Modbus standard.
            Assert.Contains("CRC", Assert.Throws<Exception>(() => ModbusHelper.DecodeRequest(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCE }, 0, true)).Message);
            Assert.Contains("too small", Assert.Throws<Exception>(() => ModbusHelper.DecodeRequest(new byte[] { 0x01, 0x03, 0x00, 0x00 }, 0, true)).Message);
            Assert.Contains("quantity", Assert.Throws<Exception>(() => ModbusHelper.EncodeRequest(new ModbusRequest { SlaveAddress = 1, Quantity = 126 }, true)).Message);
        }

        [Fact]
        public void CrcAlgorithmsGiveTheirCheckValues()
        {
            // "123456789" is the usual CRC check input, and each expected number is that
            // algorithm's check value for it.
            var check = System.Text.Encoding.ASCII.GetBytes("123456789");
            Assert.Equal(0xBB3D, CrcHelper.Calc(CrcHelper.Algorithm.Crc16IBM, check));
            Assert.Equal(0x4B37, CrcHelper.Calc(CrcHelper.Algorithm.Modbus, check));
            Assert.Equal(0xC2B7, CrcHelper.Calc(CrcHelper.Algorithm.En13757, check));
        }

        [Fact]
        public void MiotyUplinkIsDecodedWithJsonBlueprint()
        {
            // Fields are read in order by bit size: a 1-bit flag, a 16-bit little-endian
            // temperature scaled by "$ / 10.0 - 40", and a 7-bit humidity, 24 bits in all,
            // matching the three-byte payload below.
            var json = @"{ ""version"": ""1.0"", ""typeEui"": ""A0412D0920001201"",
                ""meta"": { ""name"": ""Temperature/humidity"", ""article"": ""T1"", ""vendor"": ""Velsavo"" },
                ""uplink"": [ { ""id"": 1, ""payload"": [
                    { ""name"": ""alarm"", ""component"": ""flag"" },
                    { ""name"": ""temperature"", ""component"": ""temp"" },
                    { ""name"": ""humidity"", ""component"": ""hum"" } ] } ],
                ""component"": {
                    ""flag"": { ""size"": 1, ""type"": ""bool"" },
                    ""temp"": { ""size"": 16, ""type"": ""uint"", ""func"": ""$ / 10.0 - 40"", ""unit"": ""°C"", ""littleEndian"": true },
                    ""hum"": { ""size"": 7, ""type"": ""uint"", ""unit"": ""%"" } } }";

            var blueprint = MiotyHelper.BuildBlueprintFromJson(json);
            // 1 | 0x0263 little endian (611 -> 21.1 °C) | 45
            var payload = MiotyHelper.ExtractPayload(new byte[] { 0xB1, 0x81, 0x2D }, blueprint);

            Assert.Equal("A0412D0920001201", blueprint.TypeEui);
            Assert.True(payload[0].GetValue<bool>());
            // Compared to three decimals because 611 / 10.0 - 40 is not exactly 21.1 in floating
            // point.
            Assert.Equal(21.1, payload[1].GetValue<double?>().Value, 3);
            Assert.Equal(45.0, payload[2].GetValue<double?>());
        }

        [Fact]
        public void BitReaderReadsLittleEndianBytesInByteOrder()
        {
            // With littleEndian set, the bytes 01 00 read as 1, and without it as 0x0100; three
            // bytes 01 02 03 read little-endian give 0x030201.
            Assert.Equal(1u, new BitReader(new byte[] { 0x01, 0x00 }).ReadAsUint(16, true));
            Assert.Equal(0x0100u, new BitReader(new byte[] { 0x01, 0x00 }).ReadAsUint(16, false));
            Assert.Equal(0x030201ul, new BitReader(new byte[] { 0x01, 0x02, 0x03 }).ReadAsUlong(24, true));
        }

        [Fact]
        public async Task FileIsDownloadedFromUrlAndBytesAreStored()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 lets the operating system choose a free port, which is read back from
            // LocalEndpoint.
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var served = Task.Run(async () =>
            {
                using var client = await listener.AcceptTcpClientAsync();
                using var stream = client.GetStream();
                // The request is read once and its content ignored; the reply declares five bytes
                // and closes the connection.
                await stream.ReadAsync(new byte[4096], 0, 4096);
                var response = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 5\r\nConnection: close\r\n\r\nhello");
                await stream.WriteAsync(response, 0, response.Length);
            });

            var folder = "tests-" + Guid.NewGuid().ToString("N");
            // The stored file takes its name from the last path segment of the URL, as the
            // EndsWith check shows.
            var downloaded = await FileHelper.DownloadUrlToFileAsync($"http://127.0.0.1:{port}/firmware.bin", null, folder);
            await served;
            listener.Stop();
            var stored = await FileHelper.StoreBinaryFileAsync(new byte[] { 1, 2, 3 }, "stored.bin", folder);

            Assert.EndsWith("firmware.bin", downloaded);
            Assert.Equal("hello", File.ReadAllText(downloaded));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(stored));
            Directory.Delete(Path.GetDirectoryName(stored), true);
        }

        [Fact]
        public void TimeoutGuardCountsDownAndTimesOut()
        {
            // Just after creation, the remaining time lies between 1 and 200 ms; after 250 ms the
            // guard has timed out and the remaining time stops at zero instead of going negative.
            var guard = new TimeoutGuard(TimeSpan.FromMilliseconds(200));
            Assert.False(guard.HasTimedout());
            Assert.InRange(guard.RemainingUntilTimeout().TotalMilliseconds, 1, 200);

            Thread.Sleep(250);

            Assert.True(guard.HasTimedout());
            Assert.Equal(TimeSpan.Zero, guard.RemainingUntilTimeout());
        }
    }
}
