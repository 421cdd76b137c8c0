// Stand-in for a wired M-Bus meter on a serial line: it answers a REQ_UD2 short frame sent to its own
// primary address with an RSP_UD long frame (long header, its data records) and stays silent otherwise.
using System;
using System.IO;
using System.Threading.Tasks;
using Velsavo.Helpers;
using Velsavo.Mbus;
using Velsavo.Mbus.Models;
using Velsavo.Serial;

namespace Velsavo.Stubs
{
    public class MbusMeterTransport : AbstractSerialTransport
    {
        private const byte REQ_UD2 = 0x5B;
        private const byte RSP_UD = 0x08;

        public byte Address { get; }
        public string IdentificationNumber { get; }
        public string ManufacturerCode { get; set; } = "LAS";
        public MbusDeviceType DeviceType { get; set; } = MbusDeviceType.ROOM_SENSOR;
        public byte Version { get; set; } = 1;

        /// <summary>Data records (DIF, VIF..., data) in the order they are sent</summary>
        public byte[][] Records { get; set; }

        private byte AccessNumber;

        public MbusMeterTransport(byte address, string identificationNumber, params byte[][] records)
        {
            Address = address;
            IdentificationNumber = identificationNumber;
            Records = records;
        }

        public override Task<SerialPortInfo[]> GetAllPorts()
        {
            return Task.FromResult(new[] { new SerialPortInfo { Name = "mbus-meter-" + Address } });
        }

        public override Task<bool> SetupTransportAsync(SerialConfiguration configuration)
        {
            return Task.FromResult(true);
        }

        public override Task<bool> WriteTransportDataAsync(byte[] data)
        {
            var answer = Answer(data);
            if (answer != null)
            {
                Task.Run(() => ReceivedTransportData(answer));
            }
            return Task.FromResult(true);
        }

        /// <summary>The RSP_UD frame for a REQ_UD2 (FCB either way) to this address, else null</summary>
        public byte[] Answer(byte[] request)
        {
            if (request == null || request.Length != 5 || request[0] != 0x10 || request[4] != 0x16 ||
                MbusHelper.CalculateChecksum(request, 1, 2) != request[3] ||
                (request[1] & 0xDF) != REQ_UD2 || request[2] != Address)
            {
                return null;
            }

            var payload = new MemoryStream();
            foreach (var record in Records ?? new byte[0][])
            {
                payload.Write(record, 0, record.Length);
            }

            var packet = new MbusPacket()
            {
                CField = RSP_UD,
                AField = Address,
                TransportHeader = new MbusLongTransportHeader()
                {
                    IdentificationNumber = IdentificationNumber,
                    ManufacturerCode = ManufacturerCode,
                    Version = Version,
                    DeviceType = DeviceType,
                    AccessNumber = AccessNumber++,
                    Status = new MbusTransportStatus(0)
                },
                PayloadBytes = payload.ToArray()
            };
            return packet.ToBytes();
        }

        /// <summary>
        /// mbus-meter ADDRESS IDENTIFICATION RECORD-HEX...: reads request frames as hex lines on standard input
        /// and writes each answer as a hex line (an empty line when the meter stays silent).
        /// </summary>
        public static int Run(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: mbus-meter <address> <identification number> [record hex]...");
                return 2;
            }

            var records = new byte[args.Length - 3][];
            for (int ix = 3; ix < args.Length; ix++)
            {
                records[ix - 3] = ByteHelper.HexStringToBytes(args[ix]);
            }
            var meter = new MbusMeterTransport(Convert.ToByte(args[1]), args[2], records);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                var answer = meter.Answer(ByteHelper.HexStringToBytes(line));
                Console.WriteLine(answer == null ? "" : ByteHelper.BytesToHexString(answer));
            }
            return 0;
        }
    }
}
