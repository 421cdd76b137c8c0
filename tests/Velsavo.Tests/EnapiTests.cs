/*
 * Exercises the wired ENAPI communicator against an in-process GatewayDevice reached through
 * GatewaySerialTransport, so requests and answers pass through the real protocol code without
 * hardware. Most tests start from ConnectAsync, which returns the connected communicator together
 * with the device, so assertions can inspect device state that the protocol does not echo back.
 * Flags on the device (PasswordRequiredGroups, NotSupportedAnswers and the error switches) or on
 * the transport (AnswerDelayMillis, FailWrites) are set between calls to steer the next answer.
 * The tests cover port listing and hot-plug events, settings round trips, model byte layouts,
 * timeout and write-failure recovery, security and certificate transfer, chunked firmware upload,
 * and the mapping of device error answers to typed exceptions.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Velsavo.Enapi;
using Velsavo.Enapi.Exceptions;
using Velsavo.Enapi.Models;
using Velsavo.Mbus.Models;
using Velsavo.Modbus;
using Velsavo.Modbus.Models;
using Velsavo.Serial;
using Velsavo.Stubs;
using Xunit;

namespace Velsavo.Tests
{
    public class EnapiTests
    {
        /// <summary>
        /// Builds a fresh device and transport on each call, so no device state carries over
        /// between tests; the one-second final timeout limits how long a query waits for a missing
        /// answer before the communicator throws.
        /// </summary>
        private static async Task<(EnapiWiredCommunicator, GatewayDevice)> ConnectAsync()
        {
            var device = new GatewayDevice();
            var communicator = new EnapiWiredCommunicator(new GatewaySerialTransport(device, "ttyGW0")) { DefaultFinalTimeoutMillis = 1000 };
            await communicator.ConnectAsync(new SerialConfiguration("ttyGW0"));
            return (communicator, device);
        }

        [Fact]
        public async Task PortsAreListedAndWatchedAndGatewayIsConnectedByNameAndAuto()
        {
            // The listing order differs from the constructor order, so the assertion also fixes
            // the order in which the transport reports its ports.
            var transport = new GatewaySerialTransport(new GatewayDevice(), "ttyGW0", "ttyS0");
            Assert.Equal(new[] { "ttyS0", "ttyGW0" }, (await transport.GetAllPorts()).Select(p => p.Name));
            var added = new TaskCompletionSource<string>();
            // Single() requires the change event to carry exactly one added port, and TrySetResult
            // keeps a repeated event from throwing inside the handler.
            EventHandler<SerialPortsChangedEventArgs> watcher = (s, e) => added.TrySetResult(e.AddedPorts.Single().Name);
            transport.OnAvailablePortsChanged += watcher;
            // Gives the subscription time to take effect before the port appears, so the addition
            // is reported as a change.
            await Task.Delay(300);
            transport.AddPort("ttyUSB0");
            // WhenAny against a five-second delay turns a missing event into an assertion failure
            // instead of a hung test.
            Assert.Same(added.Task, await Task.WhenAny(added.Task, Task.Delay(5000)));
            Assert.Equal("ttyUSB0", added.Task.Result);
            // The handler is removed before RemovePort, so the removal never reaches the already
            // completed source.
            transport.OnAvailablePortsChanged -= watcher;
            transport.RemovePort("ttyUSB0");

            var communicator = new EnapiWiredCommunicator(transport);
            Assert.True(await communicator.ConnectAsync(new SerialConfiguration("ttyGW0")));
            Assert.True(await communicator.IsReady());
            // Version is populated once ConnectAsync and IsReady have returned; the asserted
            // string is the firmware version the device reports.
            Assert.Equal("11.150", communicator.Version.FwVersion);
            Assert.True(await communicator.DisconnectAsync());
            Assert.False(communicator.Connected);

            // With AUTO_DETECT the communicator picks the port itself, and SerialConfig ending on
            // ttyGW0 shows it settled on the gateway's port rather than on ttyS0.
            Assert.True(await communicator.ConnectAsync(new SerialConfiguration(SerialConfiguration.AUTO_DETECT)));
            Assert.Equal("ttyGW0", communicator.SerialConfig.PortName);
            Assert.NotNull(communicator.Version);
            await communicator.DisconnectAsync();
        }

        [Fact]
        public async Task SettingsAreWrittenAndReadBack()
        {
            var (communicator, _) = await ConnectAsync();
            // Each setter returns the value the device reports back, so comparing it with the
            // argument checks the write, and the getter checks that the value persisted.
            Assert.Equal(70, await communicator.SetMinRssi(70));
            Assert.Equal(70, await communicator.GetMinRssi());
            Assert.Equal("192.168.10.20", await communicator.SetIpAddress("192.168.10.20"));
            Assert.Equal("192.168.10.20", await communicator.GetIpAddress());
            // Two indices are written so the reads below show that each index keeps its own
            // minutes.
            await communicator.SetSuppressionTimerIndex(new EnapiSuppressionTimerIndex { Index = 2, SuppressionTimerMinutes = 1440 });
            await communicator.SetSuppressionTimerIndex(new EnapiSuppressionTimerIndex { Index = 3, SuppressionTimerMinutes = 60 });
            var timer = await communicator.GetSuppressionTimerIndex(2);
            Assert.Equal(1440u, timer.SuppressionTimerMinutes);
            Assert.Equal(60u, (await communicator.GetSuppressionTimerIndex(3)).SuppressionTimerMinutes);
            // The object read back is reused for the write, so its Index stays 2 and only the
            // minutes change to 30.
            timer.SuppressionTimerMinutes = 30;
            Assert.Equal(2u, (await communicator.SetSuppressionTimerIndex(timer)).Index);
            Assert.Equal(30u, (await communicator.GetSuppressionTimerIndex(2)).SuppressionTimerMinutes);

            // 1234567890123 does not fit in 32 bits, so the round trip shows the pulse counter is
            // carried as a 64-bit value.
            Assert.Equal(1234567890123ul, await communicator.SetPulse(1, 1234567890123));
            Assert.Equal(1234567890123ul, await communicator.GetPulse(1));
            await communicator.SetModemCommParam("apn.example");
            Assert.Equal("apn.example", await communicator.GetModemCommParam());
            await communicator.SetModemCommSettings(new EnapiModemCommSettings { Host = "broker.example", Port = "8883", Username = "gw", Password = "secret" });
            Assert.Equal("secret", (await communicator.GetModemCommSettings()).Password);
            // CustomQuery sends raw payload bytes under the set-upload-time command without any
            // typed setter; the typed getter must then decode them as StartTime 16 and Interval 0.
            await communicator.CustomQuery(null, null, new[] { (byte)EnapiBaseCommand.ENAPI_SET_MODEM_UPLOAD_TIME }, new byte[] { 0x10, 0x00, 0x7F });
            var uploadTime = await communicator.GetModemUploadTime();
            Assert.Equal(16, uploadTime.StartTime);
            Assert.Equal(0, uploadTime.Interval);
        }

        [Fact]
        public void ModelsKeepTheirFieldsAndIdentifiersAreChecked()
        {
            // An eight-digit string is accepted and non-numeric text is refused.
            Assert.True(EnapiHelper.IsValidIdentifier("12345678"));
            Assert.False(EnapiHelper.IsValidIdentifier("garbage"));
            var timer = new EnapiCustomMeterSuppressionTimer { ManufacturerCode = "LAS", IdentificationNumber = "12345678", Version = 3, DeviceType = MbusDeviceType.WATER, SuppressionTimerIndex = 2 };
            // ToBytes followed by CreateFromBytes at offset 0 with length 9 must give back the
            // version and device type that were written.
            var parsed = EnapiCustomMeterSuppressionTimer.CreateFromBytes(null, timer.ToBytes(null), 0, 9);
            Assert.Equal((byte?)3, parsed.Version);
            Assert.Equal(MbusDeviceType.WATER, parsed.DeviceType);
            // Four bytes are supplied but only two are declared as the record, and parsing must
            // throw; ThrowsAny accepts any exception type.
            Assert.ThrowsAny<Exception>(() => EnapiManufacturerToRoute.CreateFromBytes(null, new byte[] { 1, 0x2C, 0x30, 7 }, 0, 2));
            // Two separately built instances with the same arguments must compare equal, so Equals
            // compares values rather than references.
            Assert.True(new EnapiManufacturerToRoute(1, null).Equals(new EnapiManufacturerToRoute(1, null)));
            var request = new ModbusRequest { SlaveAddress = 1, FunctionCode = ModbusFunctionCode.ReadHoldingRegisters, StartAddress = 0, Quantity = 10 };
            var setting = new EnapiModbusMasterSetting(1, request, 10);
            // The expected layout is seven bytes taken from the setting's own fields, followed by
            // the request as ModbusHelper encodes it with CRC, so ToBytes must produce exactly
            // that sequence.
            var expected = new byte[] { 1, 0, 10, (byte)setting.Baudrate, (byte)setting.Stopbits, (byte)setting.Parity, (byte)setting.ResponseType }.Concat(ModbusHelper.EncodeRequest(request, true));
            Assert.Equal(expected, setting.ToBytes());
        }

        /// <summary>
        /// Transport that throws IOException from WriteTransportDataAsync while FailWrites is set
        /// and otherwise delegates to the base transport.
        /// </summary>
        private class FailingTransport : GatewaySerialTransport
        {
            public bool FailWrites { get; set; }

            public FailingTransport(GatewayDevice device) : base(device, "ttyGW0") { }

            public override Task<bool> WriteTransportDataAsync(byte[] data) => FailWrites ? throw new IOException("port closed") : base.WriteTransportDataAsync(data);
        }

        /// <summary>
        /// The first half checks that an answer arriving after its query timed out is not taken as
        /// the answer to the next query; the second half checks that a failed write does not block
        /// later queries.
        /// </summary>
        [Fact]
        public async Task LateAnswerOrFailedWriteLeavesTheNextQueryItsOwnAnswer()
        {
            var transport = new FailingTransport(new GatewayDevice());
            var communicator = new EnapiWiredCommunicator(transport) { DefaultFinalTimeoutMillis = 1000 };
            await communicator.ConnectAsync(new SerialConfiguration("ttyGW0"));
            await communicator.SetMinRssi(70);
            await communicator.SetIpAddress("192.168.10.20");
            // A 300 ms answer delay against a 100 ms timeout makes GetMinRssi time out while its
            // answer is still on the way.
            transport.AnswerDelayMillis = 300;
            communicator.DefaultFinalTimeoutMillis = 100;
            await Assert.ThrowsAsync<EnapiCommandTimeoutException>(() => communicator.GetMinRssi());
            // The 500 ms wait lets the stale MinRssi answer arrive before the next query, so
            // GetIpAddress returning the address rather than the RSSI shows the late answer was
            // discarded.
            await Task.Delay(500);
            transport.AnswerDelayMillis = 10;
            communicator.DefaultFinalTimeoutMillis = 1000;
            Assert.Equal("192.168.10.20", await communicator.GetIpAddress());

            transport.FailWrites = true;
            // The IOException from the transport must reach the caller unchanged.
            await Assert.ThrowsAsync<IOException>(() => communicator.GetIpAddress());
            transport.FailWrites = false;
            // Run under a five-second limit, so a communicator still stuck on the failed query
            // fails the test instead of hanging it.
            var next = Task.Run(() => communicator.GetIpAddress());
            Assert.Same(next, await Task.WhenAny(next, Task.Delay(5000)));
            Assert.Equal("192.168.10.20", next.Result);
        }

        [Fact]
        public async Task RawCommandIsAnsweredWithTheDevicesObject()
        {
            var (communicator, device) = await ConnectAsync();
            await communicator.SetMinRssi(82);
            // The raw answer is split into ResponseCommand, which echoes the MIN_RSSI command
            // byte, and ResponsePayload, which holds the 82 written just before.
            var response = await communicator.CustomQuery(null, null, new byte[] { (byte)EnapiBaseCommand.ENAPI_MIN_RSSI });
            Assert.Equal(new byte[] { (byte)EnapiBaseCommand.ENAPI_MIN_RSSI }, response.ResponseCommand);
            Assert.Equal(new byte[] { 82 }, response.ResponsePayload);
            // From here on the device demands a password for access group 1, and the query below
            // must fail with the password-required exception even though it supplies a password.
            device.PasswordRequiredGroups = 1;
            await Assert.ThrowsAsync<EnapiPasswordRequiredForAccessGroupException>(() => communicator.CustomQuery("87654321", null, new byte[] { (byte)EnapiBaseCommand.ENAPI_MIN_RSSI }));
            Assert.Null(communicator.IdentificationNumber);
        }

        [Fact]
        public async Task SecuritySettingsAndCertificatesAreApplied()
        {
            var (communicator, device) = await ConnectAsync();
            // After the password for group 1 is changed, the device holds the new one, and a
            // second change that presents the old password must fail because it no longer matches.
            await communicator.ChangeAccessPassword("00000000", "12345678", 1);
            Assert.Equal("12345678", device.GetPassword(1));
            await Assert.ThrowsAnyAsync<Exception>(() => communicator.ChangeAccessPassword("00000000", "11111111", 1));
            // The key is passed as 32 hex digits (16 bytes), and the device ends up holding the
            // same hex string.
            await communicator.SetAesKey("00CF3BA3E3CC6CC2887CA4115725F521");
            Assert.Equal("00CF3BA3E3CC6CC2887CA4115725F521", device.AesKey);
            Assert.Equal(EnapiEncryptionMode.D, await communicator.SetEncryptionMode(EnapiEncryptionMode.D));
            Assert.Equal(EnapiEncryptionMode.D, await communicator.GetEncryptionMode());
            Assert.Equal(EnapiAutoLock.Unlocked, (await communicator.GetAutoLockStatus()).AutoLock);

            // Three hundred bytes whose values wrap through the byte cast: i = 256 gives 0.
            var certificate = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            // The header with Size 300 is sent before any data, and the returned Timestamp shows
            // the device accepted it.
            var header = await communicator.SetCertificateFileHeader(new EnapiCertificateFileHeader { Type = EnapiCertificateType.Root, Timestamp = 1700000000, Size = 300, Crc = 0x1234 });
            Assert.Equal(1700000000u, header.Timestamp);
            ushort offset = 0;
            EnapiCertificateSendDataResult sent;
            // Each call sends from offset onward and reports how many bytes went out; advancing by
            // NbrOfBytesSent until Completed works for any chunk size, e.g. at 128 bytes per call
            // the offsets would run 0, 128, 256 and the third call would send the last 44 bytes.
            do
            {
                sent = await communicator.SendCertificateData(EnapiCertificateType.Root, certificate, offset);
                offset += sent.NbrOfBytesSent;
            }
            while (!sent.Completed);
            // The first timestamp argument must land in the device's first applied-certificate
            // slot.
            await communicator.ApplyCertificates(1700000000, 0, 0);
            Assert.Equal(1700000000u, device.AppliedCertificateTimestamps[0]);
        }

        [Fact]
        public async Task FirmwareIsSentInChunksThatMakeUpTheFile()
        {
            var (communicator, device) = await ConnectAsync();
            // Each byte is i * 7 truncated to a byte (i = 40 gives 280, stored as 24), so a chunk
            // placed at the wrong offset would change the stored image.
            var file = new EnapiUpgradeLocalFile { Header = new EnapiUpgradeLocalFileHeader { HardwareModel = 3, HardwareVersion = 1, FirmwareVersion = 160 }, Data = Enumerable.Range(0, 1000).Select(i => (byte)(i * 7)).ToArray() };
            await communicator.SetFirmwareHeader(file.Header);
            for (uint offset = 0; offset < file.Data.Length;)
            {
                // SendFirmwareData returns how many bytes the device accepted, and offset advances
                // by that amount until all 1000 bytes are sent.
                offset += await communicator.SendFirmwareData(file, offset);
            }
            await communicator.ApplyFirmware(file);
            // Comparing the whole image shows the chunks were stored contiguously and in order.
            Assert.Equal(file.Data, device.FirmwareImage);
            Assert.Equal(160, device.FirmwareHeader.FirmwareVersion);
            Assert.True(device.FirmwareApplied);
        }

        [Fact]
        public async Task FirmwareChunkOutOfOrderIsRefused()
        {
            var (communicator, device) = await ConnectAsync();
            var file = new EnapiUpgradeLocalFile { Header = new EnapiUpgradeLocalFileHeader { HardwareModel = 3 }, Data = new byte[400] };
            await communicator.SetFirmwareHeader(file.Header);
            // Starting at offset 180 with nothing sent would skip bytes 0 to 179, so the device
            // refuses the chunk and its image stays empty.
            await Assert.ThrowsAsync<EnapiOperationFailedException>(() => communicator.SendFirmwareData(file, 180));
            Assert.Empty(device.FirmwareImage);
        }

        /// <summary>
        /// Each row switches on exactly one device error state and expects the same SetMinRssi call
        /// to surface the matching exception type.
        /// </summary>
        [Theory]
        [InlineData("password", typeof(EnapiPasswordRequiredForAccessGroupException))]
        [InlineData("key", typeof(EnapiCommandEncryptionKeyRequiredException))]
        [InlineData("reset", typeof(EnapiCommandDoFactoryResetException))]
        [InlineData("autolock", typeof(EnapiCommandAutolockDetectedException))]
        [InlineData("not supported", typeof(EnapiCommandNotSupportedException))]
        public async Task DeviceErrorAnswersReachTheCallerAsExceptions(string state, Type expected)
        {
            var (communicator, device) = await ConnectAsync();
            device.PasswordRequiredGroups = (byte)(state == "password" ? 1 : 0);
            device.EncryptionKeyRequired = state == "key";
            device.FactoryResetRequired = state == "reset";
            device.AutoLock = state == "autolock" ? EnapiAutoLock.Locked : EnapiAutoLock.Unlocked;
            // Two not-supported answers outlast the single retry shown in
            // NotSupportedAnswerIsRetriedOnce, so the second one reaches the caller.
            device.NotSupportedAnswers = state == "not supported" ? 2 : 0;
            var e = await Assert.ThrowsAsync(expected, () => communicator.SetMinRssi(60));
            if (e is EnapiPasswordRequiredForAccessGroupException passwordRequired)
            {
                Assert.Equal((byte)1, passwordRequired.RequiredAccessGroup);
                // Presenting the access password through RestartAutoLockWithAccessPassword opens
                // group 1, after which the same write succeeds.
                await communicator.RestartAutoLockWithAccessPassword("00000000");
                Assert.Equal(60, await communicator.SetMinRssi(60));
            }
        }

        [Fact]
        public async Task MalformedObjectIsNackedAndReachesTheCaller()
        {
            var (communicator, _) = await ConnectAsync();
            // Index 9 ends in EnapiCommandValidationFailedException, while a raw command the
            // device rejects comes back from CustomQuery as a NACK response instead of an
            // exception.
            await Assert.ThrowsAsync<EnapiCommandValidationFailedException>(() => communicator.GetSuppressionTimerIndex(9));
            var response = await communicator.CustomQuery(null, null, new byte[] { 0xFC, 0x34 }, new byte[] { 1, 2 });
            Assert.Equal(new byte[] { (byte)EnapiBaseCommand.ENAPI_NACK }, response.ResponseCommand);
        }

        [Fact]
        public async Task NotSupportedAnswerIsRetriedOnce()
        {
            var (communicator, device) = await ConnectAsync();
            await communicator.SetMinRssi(65);
            // A single not-supported answer is retried: the count dropping to 0 shows the device
            // received the retry, and the value 65 shows the retry's answer reached the caller.
            device.NotSupportedAnswers = 1;
            Assert.Equal(65, await communicator.GetMinRssi());
            Assert.Equal(0, device.NotSupportedAnswers);
        }
    }
}
