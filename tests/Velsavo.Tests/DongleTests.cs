using System;
using System.Threading.Tasks;
using Velsavo.Dongle;
using Velsavo.Enapi;
using Velsavo.Enapi.Models;
using Velsavo.Mbus.Models;
using Velsavo.Serial;
using Velsavo.Stubs;
using Xunit;

namespace Velsavo.Tests
{
    public class DongleTests
    {
        private static async Task<(EnapiDongleCommunicator, GatewaySerialTransport)> ConnectAsync(GatewayDevice meter = null)
        {
            var dongle = new GatewayDevice();
            if (meter != null) { dongle.Meters.Add(meter); }
            // The dongle ACKs a radio frame only after sending it; the communicator starts waiting for that ACK once its write returns
            var transport = new GatewaySerialTransport(dongle, "ttyACM0") { AnswerDelayMillis = 100 };
            var communicator = new EnapiDongleCommunicator(transport) { DefaultFinalTimeoutMillis = 1000 };
            await communicator.ConnectAsync(new SerialConfiguration("ttyACM0"));
            return (communicator, transport);
        }

        [Fact]
        public async Task DongleIsConnectedInTheCurrentUartOutputMode()
        {
            var (communicator, transport) = await ConnectAsync();
            Assert.Equal(EnapiDongleCommunicator.ConnectionMode.Remote, communicator.Mode);
            Assert.Equal(EnapiUartOutputMode.DongleFormatRssiNotInLengthWithMbusInfo, communicator.UartOutputMode);
            // The telemetry test passes RadioExtraBytes to Telemetry, so frames built there carry
            // these same four bytes.
            Assert.Equal(4, transport.Device.RadioExtraBytes().Length);
            Assert.Equal("11.150", communicator.Version.FwVersion);
        }

        [Fact]
        public async Task RemoteMeterIsConfiguredOverRadio()
        {
            var meter = new GatewayDevice { IdentificationNumber = "12345678" };
            var (communicator, _) = await ConnectAsync(meter);
            communicator.IdentificationNumber = "12345678";
            Assert.Equal(55, await communicator.SetMinRssi(55));
            Assert.Equal(55, await communicator.GetMinRssi());

            // The meter's own AES key is set only before the IP address calls, while the RSSI
            // calls above ran without one.
            communicator.EncryptionKey = meter.AesKey;
            Assert.Equal("10.1.2.3", await communicator.SetIpAddress("10.1.2.3"));
            Assert.Equal("10.1.2.3", await communicator.GetIpAddress());
        }

        [Fact]
        public async Task WrongIdentificationNumberIsRefusedBeforeSending()
        {
            var (communicator, _) = await ConnectAsync();
            communicator.IdentificationNumber = "12X4";
            // 12X4 is both short and not all digits. ThrowsAsync matches the exact type, so the
            // error must be a plain Exception and not a subclass.
            var e = await Assert.ThrowsAsync<Exception>(() => communicator.GetMinRssi());
            Assert.Equal("Invalid Identification number", e.Message);
        }

        [Fact]
        public async Task MeterTelemetryIsReceived()
        {
            var (communicator, transport) = await ConnectAsync();
            var received = new TaskCompletionSource<EnapiCommunicatorReceivedDataEventArgs>();
            communicator.OnReceivedData += (s, e) => received.TrySetResult(e);
            var sensor = new GatewayDevice { IdentificationNumber = "87654321" };
            var records = new byte[] { 0x02, 0x65, 0xD2, 0x08, 0x02, 0xFB, 0x1A, 0x9A, 0x01 };
            transport.Emit(sensor.Telemetry(MbusDeviceType.ROOM_SENSOR, 0x1B, records, transport.Device.RadioExtraBytes()));

            // WhenAny returns whichever task finishes first. Assert.Same fails if the 3000 ms
            // delay wins, so the test neither hangs nor reads an unset result.
            Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(3000)));
            var data = received.Task.Result;
            Assert.Equal("87654321", data.LinkHeader.IdentificationNumber);
            Assert.Equal(MbusDeviceType.ROOM_SENSOR, data.LinkHeader.DeviceType);
            Assert.NotNull(data.TransportHeader);
            Assert.Equal(records, data.PayloadBytes);
            Assert.Equal(-67, data.RSSI);
            Assert.Equal(EnapiMbusModeOutputType.T, data.MbusMode);
            Assert.Equal(EnapiMbusFrameOutputFormat.A, data.FrameFormat);
            Assert.Null(data.RoutingHeader);
        }
    }
}
