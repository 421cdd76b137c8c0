// A production-test station's use of the library: a meter's telemetry received through the USB dongle, decoded into
// its device class and tested. The gateway stand-in from stubs/, acting as a dongle, takes the USB dongle's place.
using System;
using System.Threading.Tasks;
using Velsavo.Devices;
using Velsavo.Dongle;
using Velsavo.Enapi;
using Velsavo.Mbus.Models;
using Velsavo.Serial;
using Velsavo.Stubs;

namespace Velsavo.Example
{
    public static class Program
    {
        public static async Task<int> Main()
        {
            var transport = new GatewaySerialTransport(new GatewayDevice(), "ttyACM0");
            var dongle = new EnapiDongleCommunicator(transport);
            var received = new TaskCompletionSource<EnapiCommunicatorReceivedDataEventArgs>();
            dongle.OnReceivedData += (sender, e) => received.TrySetResult(e);

            await dongle.ConnectAsync(new SerialConfiguration("ttyACM0"));
            Console.WriteLine("Dongle version: " + dongle.Version);

            // A room sensor in radio reach sends its telemetry: 21.5 °C, 45.5 %, 3300 mV
            var sensor = new GatewayDevice { IdentificationNumber = "12345678" };
            var records = new byte[] { 0x02, 0x65, 0x66, 0x08, 0x02, 0xFB, 0x1A, 0xC7, 0x01, 0x02, 0xFD, 0x46, 0xE4, 0x0C };
            transport.Emit(sensor.Telemetry(MbusDeviceType.ROOM_SENSOR, 0x1B, records, transport.Device.RadioExtraBytes()));

            if (await Task.WhenAny(received.Task, Task.Delay(5000)) != received.Task)
            {
                Console.WriteLine("No telemetry received");
                return 1;
            }
            var data = received.Task.Result;
            var device = MbusDeviceFactory.DecodeDevice(data.LinkHeader, data.TransportHeader, data.PayloadBytes);
            var valid = device.Validate();

            Console.WriteLine($"Device: {device.GetType().Name} {device}");
            foreach (var result in device.GetCurrentTestResults())
            {
                Console.WriteLine("  " + result);
            }
            foreach (var log in device.GetLogs() ?? new string[0])
            {
                Console.WriteLine("  " + log);
            }
            Console.WriteLine("Valid: " + valid);

            await dongle.DisconnectAsync();
            return valid ? 0 : 1;
        }
    }
}
