/*
 * Tests the MQTT communicator against an MQTTnet broker that runs inside the test process on a
 * free loopback port. Stub gateway clients connect to the same broker and answer on their own
 * topics. Configuration copies those topics and the gateway number into the communicator's
 * settings, so both sides meet on the same topics. The tests cover setting round trips, encrypted
 * traffic with a switch between two gateways, a timeout when no gateway answers, and how published
 * frames become events.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MQTTnet.Server;
using Velsavo.Enapi;
using Velsavo.Enapi.Exceptions;
using Velsavo.Mbus.Models;
using Velsavo.Mqtt;
using Velsavo.Stubs;
using Xunit;

namespace Velsavo.Tests
{
    /// <summary>
    /// xUnit calls InitializeAsync before each test and DisposeAsync after it, so every test method
    /// gets its own broker on its own port.
    /// </summary>
    public class MqttTests : IAsyncLifetime
    {
        /// <summary>
        /// The default stub gateway and the configuration both use this identification number, and
        /// the tests compare reported numbers and event arguments against it.
        /// </summary>
        private const string GatewayId = "12345678";
        private MqttServer broker;
        private int port;

        public async Task InitializeAsync()
        {
            // Binding to port 0 lets the OS pick a free port. The listener is stopped at once so
            // the broker can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            broker = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder().WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointBoundIPV6Address(IPAddress.None).WithDefaultEndpointPort(port).Build());
            await broker.StartAsync();
        }

        public async Task DisposeAsync()
        {
            await broker.StopAsync();
            broker.Dispose();
        }

        /// <summary>
        /// Connects the stub before returning, so the gateway is already on the broker when the
        /// communicator sends its first command.
        /// </summary>
        private async Task<GatewayMqttClient> StartGatewayAsync()
        {
            var gateway = new GatewayMqttClient(new GatewayDevice(), GatewayId, "velsavo");
            await gateway.ConnectAsync("127.0.0.1", port);
            return gateway;
        }

        /// <summary>
        /// Takes the topics from the gateway so that commands and replies meet. A non-null
        /// dataTopic replaces only the data topic, as with the wildcard filter in the telemetry
        /// test. QoS AtLeastOnce shows up as "(QoS 1)" in ToString.
        /// </summary>
        private MqttConfiguration Configuration(GatewayMqttClient gateway, string dataTopic = null) => new MqttConfiguration
        {
            Host = "127.0.0.1",
            Port = port,
            QoS = MqttConfigurationQoS.AtLeastOnce,
            IdentificationNumber = GatewayId,
            DataTopic = dataTopic ?? gateway.DataTopic,
            IndicationTopic = gateway.IndicationTopic,
            ConfigTopic = gateway.ConfigTopic,
            ResponseTopic = gateway.ResponseTopic,
        };

        [Fact]
        public async Task GatewaySettingsAreWrittenAndReadThroughTheBroker()
        {
            using var gateway = await StartGatewayAsync();
            // Sets the final timeout that each command waits for an answer; the no-answer test
            // sets a short one so it fails fast.
            var communicator = new EnapiMqttCommunicator { DefaultFinalTimeoutMillis = 3000 };
            Assert.True(await communicator.Connect(Configuration(gateway)));
            Assert.Equal(GatewayId, communicator.GetConnectedIdentificationNumber());
            // While connected, ToString shows the number, host, port and QoS; after Disconnect it
            // shows only "N/A".
            Assert.Equal($"MQTT with config: {GatewayId}@127.0.0.1:{port}, At least once (QoS 1)", communicator.ToString());

            // The set returns the value the gateway echoes, and the get reads the stub device
            // again, so matching values prove the write reached it.
            Assert.Equal(75, await communicator.SetMinRssi(75));
            Assert.Equal(75, await communicator.GetMinRssi());

            Assert.True(await communicator.Disconnect());
            Assert.False(communicator.Connected);
            Assert.Equal("MQTT with config: N/A", communicator.ToString());
        }

        [Fact]
        public async Task EncryptedQueriesAndASwitchToAnotherGatewayReachTheConfiguredGateway()
        {
            using var gateway = await StartGatewayAsync();
            using var other = new GatewayMqttClient(new GatewayDevice(), "87654321", "velsavo");
            await other.ConnectAsync("127.0.0.1", port);
            // The key comes from the first gateway's device, so the commands the communicator
            // sends to that gateway use the key that device holds.
            var communicator = new EnapiMqttCommunicator { DefaultFinalTimeoutMillis = 3000, EncryptionKey = gateway.Device.AesKey };
            await communicator.Connect(Configuration(gateway));
            Assert.Equal(60, await communicator.SetMinRssi(60));

            // Copies the second gateway's topics and number. ResubscribeToConfigurationTopics then
            // moves the communicator to them on the same connection.
            var otherConfiguration = Configuration(other);
            otherConfiguration.IdentificationNumber = other.IdentificationNumber;
            await communicator.ResubscribeToConfigurationTopics(otherConfiguration);
            // The second device is set to 90 while the first keeps 60. Switching back and reading
            // 60 shows that each command reached only the configured gateway.
            Assert.Equal(90, await communicator.SetMinRssi(90));
            Assert.Equal(90, await communicator.GetMinRssi());
            await communicator.ResubscribeToConfigurationTopics(Configuration(gateway));
            Assert.Equal(60, await communicator.GetMinRssi());
            await communicator.Disconnect();
        }

        [Fact]
        public async Task GetWithNoGatewayAnsweringTimesOut()
        {
            // The gateway is never connected, so its topics fill the configuration but no one
            // answers.
            using var gateway = new GatewayMqttClient(new GatewayDevice(), GatewayId, "velsavo");
            var communicator = new EnapiMqttCommunicator { DefaultFinalTimeoutMillis = 300 };
            await communicator.Connect(Configuration(gateway));
            // With a 300 ms final timeout, the get throws EnapiCommandTimeoutException instead of
            // waiting.
            await Assert.ThrowsAsync<EnapiCommandTimeoutException>(() => communicator.GetMinRssi());
            await communicator.Disconnect();
        }

        [Fact]
        public async Task TelemetryAndDeviceConnectedFramesReachTheirEvents()
        {
            using var gateway = await StartGatewayAsync();
            var communicator = new EnapiMqttCommunicator();
            var received = new List<EnapiMqttCommunicatorReceivedDataEventArgs>();
            var bothReceived = new TaskCompletionSource<bool>();
            // The handler may run on another thread than the test, so the list is locked. The task
            // completes when the second frame arrives.
            communicator.OnReceivedData += (s, e) => { lock (received) { received.Add((EnapiMqttCommunicatorReceivedDataEventArgs)e); if (received.Count == 2) { bothReceived.TrySetResult(true); } } };
            var connected = new TaskCompletionSource<EnapiMqttDeviceConnectedEventArgs>();
            communicator.OnDeviceConnected += (s, e) => connected.TrySetResult(e);
            // The data topic as a filter over every gateway's data
            await communicator.Connect(Configuration(gateway, "velsavo/+/data"));

            // Passing a fixed timestamp lets the Received value of both frames be compared
            // exactly.
            var at = new DateTime(2026, 3, 14, 15, 9, 26);
            // One publish produces two data events, a wired one and then a wireless one. The
            // wireless one carries the given number; the stub picks the wired one's number and
            // type.
            await gateway.PublishDataAsync("24681357", 5000, at);
            // Racing against a 5 s delay turns a lost message into an assertion failure instead of
            // a hang.
            Assert.Same(bothReceived.Task, await Task.WhenAny(bothReceived.Task, Task.Delay(5000)));

            var wired = received[0];
            Assert.Equal(EnapiDataSource.Wired, wired.Source);
            Assert.Equal("87654321", wired.LinkHeader.IdentificationNumber);
            Assert.Equal(MbusDeviceType.HEAT_OUTLET, wired.LinkHeader.DeviceType);
            Assert.Equal(GatewayId, wired.BridgerIdentificationNumber);
            Assert.Equal(at, wired.Received);
            // Only the wireless frame carries an RSSI; the wired frame leaves it null.
            Assert.Null(wired.RSSI);

            var wireless = received[1];
            Assert.Equal(EnapiDataSource.Wireless, wireless.Source);
            Assert.Equal("24681357", wireless.LinkHeader.IdentificationNumber);
            Assert.Equal("KAM", wireless.LinkHeader.ManufacturerCode);
            Assert.Equal(MbusDeviceType.WATER, wireless.LinkHeader.DeviceType);
            Assert.Equal(new byte[] { 0x04, 0x13, 0x88, 0x13, 0x00, 0x00 }, wireless.PayloadBytes);
            Assert.Equal(GatewayId, wireless.BridgerIdentificationNumber);
            Assert.Equal(-70, wireless.RSSI);
            Assert.Equal(at, wireless.Received);

            // The fields of the device-connected frame reappear unchanged in the OnDeviceConnected
            // arguments.
            await gateway.PublishDeviceConnectedAsync("11223344", "KAM", MbusDeviceType.COLD_WATER, 0x1B);
            Assert.Same(connected.Task, await Task.WhenAny(connected.Task, Task.Delay(5000)));
            var device = await connected.Task;
            Assert.Equal("11223344", device.IdentificationNumber);
            Assert.Equal("KAM", device.ManufacturerCode);
            Assert.Equal(MbusDeviceType.COLD_WATER, device.DeviceType);
            Assert.Equal(0x1B, device.Version);
            await communicator.Disconnect();
        }
    }
}
