// Stand-in run: an Enapi gateway (or the same device acting as a USB dongle with a meter in radio reach) on a serial
// port of its own; the library's serial Enapi (or dongle) calls are made against it and what comes back is printed.
using System;
using System.Linq;
using System.Threading.Tasks;
using Velsavo.Dongle;
using Velsavo.Enapi;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using Velsavo.Mbus.Models;
using Velsavo.Serial;

namespace Velsavo.Stubs
{
    public static class GatewayRun
    {
        public static async Task<int> Run(string portName)
        {
            var device = new GatewayDevice();
            var transport = new GatewaySerialTransport(device, portName, "ttyS0");
            Console.WriteLine("ports: " + string.Join(", ", (await transport.GetAllPorts()).Select(p => p.Name)));
            var gateway = new EnapiWiredCommunicator(transport);
            await gateway.ConnectAsync(new SerialConfiguration(SerialConfiguration.AUTO_DETECT));
            Console.WriteLine($"connected on {gateway.SerialConfig.PortName}: ready {await gateway.IsReady()}, version {gateway.Version}");
            Console.WriteLine($"min RSSI set {await gateway.SetMinRssi(75)}, read {await gateway.GetMinRssi()}");
            Console.WriteLine($"IP address set {await gateway.SetIpAddress("10.0.0.17")}, read {await gateway.GetIpAddress()}");
            await gateway.SetSuppressionTimerIndex(new EnapiSuppressionTimerIndex { Index = 1, SuppressionTimerMinutes = 720 });
            Console.WriteLine($"suppression timer 1: {(await gateway.GetSuppressionTimerIndex(1)).SuppressionTimerMinutes} min");
            var raw = await gateway.CustomQuery(null, null, new byte[] { (byte)EnapiBaseCommand.ENAPI_MIN_RSSI });
            Console.WriteLine($"raw MIN_RSSI: {ByteHelper.BytesToHexString(raw.ResponseCommand)} {ByteHelper.BytesToHexString(raw.ResponsePayload)}");
            await gateway.ChangeAccessPassword("00000000", "24681357", 1);
            Console.WriteLine($"password 1 now {device.GetPassword(1)}; AES key set {await gateway.SetAesKey("00112233445566778899AABBCCDDEEFF")}");
            Console.WriteLine($"encryption mode {await gateway.SetEncryptionMode(EnapiEncryptionMode.B)}, autolock {(await gateway.GetAutoLockStatus()).AutoLock}");
            var certificate = Enumerable.Range(0, 250).Select(i => (byte)i).ToArray();
            await gateway.SetCertificateFileHeader(new EnapiCertificateFileHeader { Type = EnapiCertificateType.Client, Timestamp = 1710000000, Size = 250, Crc = CrcHelper.Calc(CrcHelper.Algorithm.Crc16IBM, certificate) });
            for (ushort offset = 0, sent = 1; sent > 0; offset += sent)
            {
                var result = await gateway.SendCertificateData(EnapiCertificateType.Client, certificate, offset);
                sent = result.Completed ? (ushort)0 : result.NbrOfBytesSent;
            }
            await gateway.ApplyCertificates(0, 1710000000, 0);
            Console.WriteLine($"certificates applied: {string.Join(", ", device.AppliedCertificateTimestamps)}");
            var file = new EnapiUpgradeLocalFile { Header = new EnapiUpgradeLocalFileHeader { HardwareModel = 2, HardwareVersion = 1, FirmwareVersion = 151 }, Data = Enumerable.Range(0, 700).Select(i => (byte)(i * 13)).ToArray() };
            await gateway.SetFirmwareHeader(file.Header);
            var chunks = 0;
            for (uint offset = 0; offset < file.Data.Length; chunks++) { offset += await gateway.SendFirmwareData(file, offset); }
            await gateway.ApplyFirmware(file);
            Console.WriteLine($"firmware: {chunks} chunks, image matches file {device.FirmwareImage.SequenceEqual(file.Data)}, applied {device.FirmwareApplied}");
            device.PasswordRequiredGroups = 1;
            try { await gateway.GetMinRssi(); } catch (Exception e) { Console.WriteLine($"locked device: {e.GetType().Name}: {e.Message}"); }
            await gateway.DisconnectAsync();
            return 0;
        }

        public static async Task<int> RunDongle(string portName)
        {
            var meter = new GatewayDevice { IdentificationNumber = "31415926" };
            var device = new GatewayDevice();
            device.Meters.Add(meter);
            var transport = new GatewaySerialTransport(device, portName);
            var dongle = new EnapiDongleCommunicator(transport);
            dongle.OnReceivedData += (s, e) => Console.WriteLine($"received from {e.LinkHeader.IdentificationNumber} ({e.LinkHeader.DeviceType}): payload {ByteHelper.BytesToHexString(e.PayloadBytes)}, RSSI {e.RSSI}, mode {e.MbusMode}, format {e.FrameFormat}");
            await dongle.ConnectAsync(new SerialConfiguration(portName));
            Console.WriteLine($"dongle {dongle}, UART output mode {dongle.UartOutputMode}, mode {dongle.Mode}");
            dongle.IdentificationNumber = meter.IdentificationNumber;
            Console.WriteLine($"remote meter: min RSSI set {await dongle.SetMinRssi(58)}, read {await dongle.GetMinRssi()}");
            dongle.EncryptionKey = meter.AesKey;
            Console.WriteLine($"remote meter, encrypted request: IP address set {await dongle.SetIpAddress("172.16.0.9")}, read {await dongle.GetIpAddress()}");
            dongle.IdentificationNumber = "3141592X";
            try { await dongle.GetMinRssi(); } catch (Exception e) { Console.WriteLine("wrong identification number: " + e.Message); }
            transport.Emit(new GatewayDevice { IdentificationNumber = "27182818" }.MeterData(MbusDeviceType.ROOM_SENSOR, new byte[] { 0x02, 0x65, 0xD2, 0x08, 0x02, 0xFB, 0x1A, 0x9A, 0x01 }, device.RadioExtraBytes()));
            await Task.Delay(300);
            await dongle.DisconnectAsync();
            return 0;
        }
    }
}
