// Stand-in for the host's serial ports with an Enapi gateway attached to one of them: an AbstractSerialTransport whose
// GetAllPorts lists the ports, and which unframes what is written to the gateway's port with the project's Enapi framing,
// hands each frame to the GatewayDevice and sends its answers back framed, a little later, as a device on a serial line does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Velsavo.Enapi;
using Velsavo.Serial;

namespace Velsavo.Stubs
{
    public class GatewaySerialTransport : AbstractSerialTransport
    {
        private readonly List<string> ports;
        private readonly MemoryStream received = new MemoryStream();
        private string openPort;

        public GatewayDevice Device { get; }
        public string DevicePort { get; }
        public int AnswerDelayMillis { get; set; } = 10;

        /// <param name="devicePort">The port the gateway is attached to.</param>
        /// <param name="otherPorts">Ports that open but where nothing answers.</param>
        public GatewaySerialTransport(GatewayDevice device, string devicePort, params string[] otherPorts)
        {
            Device = device;
            DevicePort = devicePort;
            ports = otherPorts.Concat(new[] { devicePort }).ToList();
        }

        public void AddPort(string name) { lock (ports) { ports.Add(name); } }

        public void RemovePort(string name) { lock (ports) { ports.Remove(name); } }

        public override Task<SerialPortInfo[]> GetAllPorts()
        {
            lock (ports)
            {
                return Task.FromResult(ports.Select(p => new SerialPortInfo { Name = p, FriendlyName = p == DevicePort ? "Enapi gateway" : "Serial port" }).ToArray());
            }
        }

        public override Task<bool> SetupTransportAsync(SerialConfiguration configuration)
        {
            lock (ports)
            {
                openPort = ports.Contains(configuration.PortName) ? configuration.PortName : null;
            }
            received.SetLength(0);
            return Task.FromResult(openPort != null);
        }

        public override async Task<bool> CleanupTransportAsync()
        {
            openPort = null;
            return await base.CleanupTransportAsync();
        }

        public override Task<bool> WriteTransportDataAsync(byte[] data)
        {
            if (openPort == null) { return Task.FromResult(false); }
            if (openPort != DevicePort) { return Task.FromResult(true); }
            var answers = new List<byte[]>();
            lock (received)
            {
                received.Write(data, 0, data.Length);
                byte[] frame;
                while ((frame = EnapiHelper.DecodePacket(received)) != null)
                {
                    answers.AddRange(Device.AnswerFrame(frame));
                }
            }
            Send(answers);
            return Task.FromResult(true);
        }

        /// <summary>Sends a packet the device sends of its own accord, such as a meter's data it received.</summary>
        public void Emit(byte[] packet) => Send(new List<byte[]> { GatewayDevice.AddCrc(packet) });

        /// <summary>Sends the frames (each ending with its CRC) one after another, each after the answer delay.</summary>
        public void Send(List<byte[]> frames)
        {
            // A thread of its own, as a serial line's reader has, so a caller blocking the thread pool does not hold the answers up
            new Thread(() =>
            {
                foreach (var frame in frames)
                {
                    Thread.Sleep(AnswerDelayMillis);
                    ReceivedTransportData(EnapiHelper.EncodePacket(frame));
                }
            }) { IsBackground = true }.Start();
        }
    }
}
