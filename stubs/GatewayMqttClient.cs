// Stand-in for a gateway's MQTT side: an MQTT client that takes the wireless M-Bus frames sent to the gateway on its
// CONFIG topic, has the GatewayDevice answer the Enapi objects they carry and sends the answer back as a wireless M-Bus
// frame on its RESPONSE topic. It publishes telemetry on DATA (wired M-Bus frames carrying the gateway's records: its wired
// meter's reading, and a wireless meter's frame it received) and device-connected frames on INDICATION.
using System;
using System.Buffers;
using System.Linq;
using System.Threading.Tasks;
using MQTTnet;
using Velsavo.Helpers;
using Velsavo.Mbus;
using Velsavo.Mbus.Models;
using Velsavo.Mbus.Models.Datarecords;

namespace Velsavo.Stubs
{
    public class GatewayMqttClient : IDisposable
    {
        private const byte RSP_UD = 0x08;
        private const byte ACC_NR = 0x47;

        private readonly IMqttClient client = new MqttClientFactory().CreateMqttClient();
        private readonly WmbusPacketizer wmbus = new WmbusPacketizer();
        private readonly MbusPacketizer mbus = new MbusPacketizer();
        private byte accessNumber;

        public GatewayDevice Device { get; }
        public string IdentificationNumber { get; }
        public string ManufacturerCode { get; set; } = "LAS";
        public byte Version { get; set; } = 1;
        /// <summary>The wired M-Bus meter the gateway reads for its DATA frames.</summary>
        public MbusMeterTransport WiredMeter { get; set; }
        /// <summary>RSSI (dBm) at which the gateway receives wireless meters.</summary>
        public int Rssi { get; set; } = -70;
        public string DataTopic { get; }
        public string IndicationTopic { get; }
        public string ConfigTopic { get; }
        public string ResponseTopic { get; }

        /// <summary>Topics are {topicPrefix}/{identificationNumber}/data, /indication, /config and /response.</summary>
        public GatewayMqttClient(GatewayDevice device, string identificationNumber, string topicPrefix)
        {
            Device = device;
            IdentificationNumber = identificationNumber;
            var root = $"{topicPrefix}/{identificationNumber}/";
            DataTopic = root + "data";
            IndicationTopic = root + "indication";
            ConfigTopic = root + "config";
            ResponseTopic = root + "response";
            // An energy reading (kWh, 32 bit)
            WiredMeter = new MbusMeterTransport(1, "87654321", new byte[] { 0x04, 0x06, 0x39, 0x30, 0x00, 0x00 }) { DeviceType = MbusDeviceType.HEAT_OUTLET };
        }

        public async Task ConnectAsync(string host, int port)
        {
            client.ApplicationMessageReceivedAsync += e => AnswerConfigAsync(e.ApplicationMessage.Payload.ToArray());
            await client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer(host, port).WithClientId($"gateway-{IdentificationNumber}-{Guid.NewGuid():N}").Build());
            await client.SubscribeAsync(ConfigTopic);
        }

        public Task DisconnectAsync() => client.DisconnectAsync();

        public void Dispose() => client.Dispose();

        /// <summary>
        /// A CONFIG frame is a wireless M-Bus SND_UD whose application data (after 2F 2F 0F 7F, encrypted with the gateway's
        /// AES key when its transport header says so) is |identification number|sequence number|length|Enapi objects|.
        /// The answer repeats the first three with the device's answer objects; a frame for another gateway is not answered.
        /// </summary>
        private async Task AnswerConfigAsync(byte[] frame)
        {
            var request = wmbus.ProcessPacket(frame);
            var data = request?.PayloadBytes;
            if (data == null) { return; }
            if (MbusHelper.IsPayloadEncrypted(request.LinkHeader, request.TransportHeader))
            {
                data = MbusHelper.DecryptData(data, ByteHelper.HexStringToBytes(Device.AesKey), request.LinkHeader, request.TransportHeader);
            }
            if (data.Length < 11 || data.Length < 11 + data[10] || MbusHelper.BytesToIdentificationNumber(data, 4) != IdentificationNumber) { return; }

            var answer = Device.Answer(data.Skip(11).Take(data[10]).ToArray()).SelectMany(a => a).ToArray();
            var response = wmbus.GenerateSendUserDataPacket(IdentificationNumber, data.Skip(4).Take(6).Append((byte)answer.Length).Concat(answer).ToArray());
            response.LinkHeader.ControlField = RSP_UD;
            response.LinkHeader.ManufacturerCode = ManufacturerCode;
            response.LinkHeader.IdentificationNumber = IdentificationNumber;
            response.LinkHeader.Version = Version;
            response.LinkHeader.DeviceType = Device.DeviceType;
            await PublishAsync(ResponseTopic, response.ToBytes());
        }

        /// <summary>
        /// Publishes on DATA the wired meter's RSP_UD followed by the gateway's own frame holding a wireless meter's SND_NR
        /// (its records: a volume in litres), both with the gateway's records (received at, its identification number).
        /// </summary>
        public Task PublishDataAsync(string wirelessMeterId, uint litres, DateTime received)
        {
            var reading = mbus.ProcessPacket(WiredMeter.Answer(mbus.GenerateRequestClass2DataPacket(WiredMeter.Address).FrameBytes));
            var wired = Frame(reading.CField, (MbusLongTransportHeader)reading.TransportHeader, reading.PayloadBytes.Concat(GatewayRecords(received)).ToArray());

            var meterFrame = new GatewayDevice { IdentificationNumber = wirelessMeterId }.TelemetryFrame("KAM", MbusDeviceType.WATER, 0x1B, new byte[] { 0x04, 0x13 }.Concat(ByteHelper.UnsignedIntToBytes(litres)).ToArray());
            var records = Record(MbusRssiDatarecord.DIB_DATA_CODING, MbusRssiDatarecord.VIB_BYTES, (byte)(Rssi + 255))
                .Concat(GatewayRecords(received))
                .Concat(Record(MbusWmbusDataContainerDatarecord.DIB_DATA_CODING, MbusWmbusDataContainerDatarecord.VIB_BYTES, new[] { (byte)meterFrame.Length }.Concat(meterFrame).ToArray()));
            var wireless = Frame(RSP_UD, new MbusLongTransportHeader { IdentificationNumber = IdentificationNumber, ManufacturerCode = ManufacturerCode, Version = Version, DeviceType = Device.DeviceType }, records.ToArray());

            return PublishAsync(DataTopic, wired.Concat(wireless).ToArray());
        }

        /// <summary>Publishes on INDICATION the ACC_NR frame the gateway sends when it notices a device.</summary>
        public Task PublishDeviceConnectedAsync(string identificationNumber, string manufacturerCode, MbusDeviceType deviceType, byte version)
        {
            return PublishAsync(IndicationTopic, Frame(ACC_NR, new MbusLongTransportHeader { IdentificationNumber = identificationNumber, ManufacturerCode = manufacturerCode, Version = version, DeviceType = deviceType }, new byte[0]));
        }

        private byte[] GatewayRecords(DateTime at)
        {
            // Date and time, type I: seconds, minutes, hours, day (+ year bits 0-2), month (+ year bits 3-6), flags
            var year = at.Year - 2000;
            var dateTime = new[] { (byte)at.Second, (byte)at.Minute, (byte)at.Hour, (byte)(at.Day | (year & 7) << 5), (byte)(at.Month | (year >> 3) << 4), (byte)0 };
            return Record(MbusDateTimeFormatIDatarecord.DIB_DATA_CODING, MbusDateTimeFormatIDatarecord.VIB_BYTES, dateTime)
                .Concat(Record(MbusFabricationNumberDatarecord.DIB_DATA_CODING, MbusFabricationNumberDatarecord.VIB_BYTES, MbusHelper.IdentificationNumberToBytes(IdentificationNumber)))
                .ToArray();
        }

        private static byte[] Record(Dib.DataCodingType coding, byte[] vib, params byte[] data) => new[] { (byte)coding }.Concat(vib).Concat(data).ToArray();

        private byte[] Frame(byte cField, MbusLongTransportHeader header, byte[] records)
        {
            header.AccessNumber = ++accessNumber;
            return new MbusPacket { CField = cField, AField = 0xFD, TransportHeader = header, PayloadBytes = records }.ToBytes();
        }

        private Task PublishAsync(string topic, byte[] payload)
        {
            return client.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(payload).Build());
        }

        /// <summary>
        /// mqtt-gateway HOST PORT TOPIC-PREFIX IDENTIFICATION-NUMBER: connects to the broker and answers CONFIG frames; lines on
        /// standard input publish: "data WIRELESS-METER-ID" (DATA frames), "connected METER-ID" (an INDICATION frame), "quit".
        /// </summary>
        public static async Task<int> Run(string[] args)
        {
            if (args.Length < 5)
            {
                Console.Error.WriteLine("usage: mqtt-gateway <host> <port> <topic prefix> <gateway identification number>");
                return 2;
            }
            using var gateway = new GatewayMqttClient(new GatewayDevice(), args[4], args[3]);
            await gateway.ConnectAsync(args[1], int.Parse(args[2]));
            Console.WriteLine($"gateway {gateway.IdentificationNumber} on {args[1]}:{args[2]}: config {gateway.ConfigTopic}, response {gateway.ResponseTopic}, data {gateway.DataTopic}, indication {gateway.IndicationTopic}");
            uint litres = 0;
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 2 && words[0] == "data")
                {
                    await gateway.PublishDataAsync(words[1], litres += 125, DateTime.Now);
                    Console.WriteLine($"published DATA: wired meter {gateway.WiredMeter.IdentificationNumber}, wireless meter {words[1]} at {litres} l");
                }
                else if (words.Length == 2 && words[0] == "connected")
                {
                    await gateway.PublishDeviceConnectedAsync(words[1], "KAM", MbusDeviceType.WATER, 0x1B);
                    Console.WriteLine($"published INDICATION: device {words[1]} connected");
                }
            }
            if (line == null)
            {
                // No more input: keep answering until stopped
                await Task.Delay(System.Threading.Timeout.Infinite);
            }
            await gateway.DisconnectAsync();
            return 0;
        }
    }
}
