// Stand-in for an Enapi gateway device: what the device answers to the Enapi objects it is sent, whatever carries them.
// It keeps its settings in memory (a Set stores, a Get returns what is stored), answers ready with ACK and version with
// a version object, takes firmware and certificate files in chunks, and gives the error answers a device gives.
// Acting as a USB dongle it ACKs a raw M-Bus packet, sends its wireless M-Bus frame to the meter in reach (another
// GatewayDevice, answering the Enapi objects inside) and hands the meter's answer back as an Enapi data packet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using Velsavo.Mbus;
using Velsavo.Mbus.Models;

namespace Velsavo.Stubs
{
    public class GatewayDevice
    {
        private readonly Dictionary<string, List<byte[]>> settings = new Dictionary<string, List<byte[]>>();
        private readonly Dictionary<byte, string> passwords = new Dictionary<byte, string> { { 1, "00000000" } };
        private readonly Dictionary<byte, byte[]> certificateHeaders = new Dictionary<byte, byte[]>();
        private readonly Dictionary<byte, MemoryStream> certificates = new Dictionary<byte, MemoryStream>();
        private readonly object sync = new object();

        public byte FirmwareVersion { get; set; } = 11;
        public ushort FirmwareSvn { get; set; } = 150;
        public MbusDeviceType DeviceType { get; set; } = MbusDeviceType.COM_CONTROLLER;
        public string AesKey { get; private set; } = "00000000000000000000000000000000";
        public EnapiAutoLock AutoLock { get; set; } = EnapiAutoLock.Unlocked;
        /// <summary>Access groups (bit 0 = group 1) whose password must be given before settings are served.</summary>
        public byte PasswordRequiredGroups { get; set; }
        public bool EncryptionKeyRequired { get; set; }
        public bool FactoryResetRequired { get; set; }
        /// <summary>Number of coming objects answered with MESSAGE_NOT_SUPPORTED.</summary>
        public int NotSupportedAnswers { get; set; }
        public EnapiUpgradeLocalFileHeader FirmwareHeader { get; private set; }
        public byte[] FirmwareImage => firmware.ToArray();
        public bool FirmwareApplied { get; private set; }
        public uint[] AppliedCertificateTimestamps { get; } = new uint[3];
        private MemoryStream firmware = new MemoryStream();
        private byte loggedInGroups;

        /// <summary>The device's own M-Bus identification number, as a meter reached over radio.</summary>
        public string IdentificationNumber { get; set; } = "00000000";
        /// <summary>Meters in radio reach when acting as a dongle.</summary>
        public List<GatewayDevice> Meters { get; } = new List<GatewayDevice>();
        public sbyte Rssi { get; set; } = -67;
        private readonly WmbusPacketizer radio = new WmbusPacketizer();
        private static int telemetryAccessNumber;

        public GatewayDevice()
        {
            Settings(null, (byte)EnapiBaseCommand.ENAPI_UART_OUTPUT_MODE).Add(new[] { (byte)EnapiUartOutputMode.LegacyFormatNoRepeaterInfo });
        }

        public string GetPassword(byte number) { lock (sync) { return passwords[number]; } }

        /// <summary>Answers a decoded frame whose last two bytes are its CRC; a frame with a wrong CRC is refused with NACK.</summary>
        public List<byte[]> AnswerFrame(byte[] frame)
        {
            List<byte[]> answers;
            if (frame.Length < 3 || CrcHelper.Calc(CrcHelper.Algorithm.Crc16IBM, frame, 0, (uint)frame.Length - 2) != ByteHelper.BytesToUnsignedShort(frame, (uint)frame.Length - 2))
            {
                answers = new List<byte[]> { Build(EnapiBaseCommand.ENAPI_NACK) };
            }
            else
            {
                answers = Answer(frame.Take(frame.Length - 2).ToArray());
            }
            return answers.Select(AddCrc).ToList();
        }

        public static byte[] AddCrc(byte[] packet) => packet.Concat(ByteHelper.UnsignedShortToBytes(CrcHelper.Calc(CrcHelper.Algorithm.Crc16IBM, packet))).ToArray();

        /// <summary>Answers the Enapi objects of one request: one answer packet holding an answer object per request object.</summary>
        public virtual List<byte[]> Answer(byte[] request)
        {
            if (request.Length > 0 && request[0] == (byte)EnapiBaseCommand.ENAPI_RAW_MBUS_DATA) { return RadioAnswer(request); }
            var objects = new List<EnapiCommand>();
            var offsets = new List<uint>();
            for (uint offset = 0; offset < request.Length;)
            {
                EnapiCommand command = null;
                try { command = EnapiCommand.Create(request, offset); } catch (Exception) { }
                if (command == null || command.GetCommandType() == null || command.PayloadLength > 0xFFFF || offset + command.PacketLength > request.Length)
                {
                    return new List<byte[]> { Build(EnapiBaseCommand.ENAPI_NACK) };
                }
                objects.Add(command);
                offsets.Add(offset + command.HeaderLength);
                offset += command.PacketLength;
            }
            var answer = new MemoryStream();
            lock (sync)
            {
                for (var i = 0; i < objects.Count; i++)
                {
                    var payload = new byte[objects[i].PayloadLength];
                    Array.Copy(request, offsets[i], payload, 0, payload.Length);
                    var bytes = AnswerObject(objects[i], payload);
                    answer.Write(bytes, 0, bytes.Length);
                }
            }
            return new List<byte[]> { answer.ToArray() };
        }

        private byte[] AnswerObject(EnapiCommand command, byte[] payload)
        {
            var baseCommand = command.TryGetCommandByteAsEnum<EnapiBaseCommand>();
            switch (baseCommand)
            {
                case EnapiBaseCommand.ENAPI_READY:
                    return Build(EnapiBaseCommand.ENAPI_ACK);
                case EnapiBaseCommand.ENAPI_VERSION:
                    return Build(EnapiBaseCommand.ENAPI_VERSION, new[] { FirmwareVersion }.Concat(ByteHelper.UnsignedShortToBytes(FirmwareSvn)).Concat(new[] { (byte)DeviceType }).ToArray());
                case EnapiBaseCommand.ENAPI_AUTOLOCK:
                    return AutoLockAnswer();
                case EnapiBaseCommand.ENAPI_RESTART_AUTOLOCK:
                    RestartAutoLock(payload);
                    return AutoLockAnswer();
            }
            if (FactoryResetRequired) { return Build(EnapiBaseCommand.ENAPI_DO_FACTORY_RESET); }
            if (NotSupportedAnswers > 0) { NotSupportedAnswers--; return Build(EnapiBaseCommand.ENAPI_MESSAGE_NOT_SUPPORTED); }
            if (AutoLock != EnapiAutoLock.Unlocked) { return AutoLockAnswer(); }
            if ((PasswordRequiredGroups & ~loggedInGroups) != 0) { return Build(EnapiBaseCommand.ENAPI_PASSWORD_REQUIRED, new[] { (byte)(PasswordRequiredGroups & ~loggedInGroups) }); }
            if (EncryptionKeyRequired && baseCommand != EnapiBaseCommand.ENAPI_ENCRYPTION && baseCommand != EnapiBaseCommand.ENAPI_SET_ENCRYPTION) { return Build(EnapiBaseCommand.ENAPI_ENCRYPTION); }

            switch (baseCommand)
            {
                case EnapiBaseCommand.ENAPI_AES_KEY:
                    return Build(EnapiBaseCommand.ENAPI_AES_KEY, ByteHelper.HexStringToBytes(AesKey));
                case EnapiBaseCommand.ENAPI_SET_AES_KEY:
                    if (payload.Length != 16) { return Build(EnapiBaseCommand.ENAPI_NACK); }
                    AesKey = ByteHelper.BytesToHexString(payload);
                    return Build(EnapiBaseCommand.ENAPI_AES_KEY_CHANGED, new byte[] { 1 });
                case EnapiBaseCommand.ENAPI_SET_CHANGE_PASSWORD:
                    return ChangePassword(payload);
            }
            switch (command.TryGetCommandByteAsEnum<EnapiExtentionTable3Command>())
            {
                case EnapiExtentionTable3Command.ENAPI_SET_FW_HEADER:
                    if (payload.Length != 4) { return Build(EnapiBaseCommand.ENAPI_NACK); }
                    FirmwareHeader = new EnapiUpgradeLocalFileHeader { HardwareModel = payload[0], HardwareVersion = payload[1], FirmwareVersion = ByteHelper.BytesToUnsignedShort(payload, 2) };
                    firmware = new MemoryStream();
                    FirmwareApplied = false;
                    return Build(EnapiExtentionTable3Command.ENAPI_GET_FW_HEADER, new byte[] { 1 });
                case EnapiExtentionTable3Command.ENAPI_SET_FW_BODY:
                    // A chunk is taken only right after the bytes already received, so the chunks make up the file in order
                    var accepted = FirmwareHeader != null && payload.Length >= 5 && payload.Length == 5 + payload[4] && ByteHelper.BytesToUnsignedInt(payload, 0) == firmware.Length;
                    if (accepted) { firmware.Write(payload, 5, payload[4]); }
                    return Build(EnapiExtentionTable3Command.ENAPI_GET_FW_BODY, new byte[] { (byte)(accepted ? 1 : 0) });
                case EnapiExtentionTable3Command.ENAPI_SET_FW_APPLY:
                    FirmwareApplied = FirmwareHeader != null && firmware.Length > 0;
                    return Build(EnapiExtentionTable3Command.ENAPI_SET_FW_APPLY, new byte[] { (byte)(FirmwareApplied ? 1 : 0) });
                case EnapiExtentionTable3Command.ENAPI_SET_CA_FILE_HEADER:
                    if (payload.Length != 9) { return Build(EnapiBaseCommand.ENAPI_NACK); }
                    certificateHeaders[payload[0]] = payload;
                    certificates[payload[0]] = new MemoryStream();
                    return Build(EnapiExtentionTable3Command.ENAPI_CA_FILE_HEADER, payload);
                case EnapiExtentionTable3Command.ENAPI_SEND_CA_FILE_BODY:
                    return CertificateBody(payload);
                case EnapiExtentionTable3Command.ENAPI_APPLY_CA_FILES:
                    return ApplyCertificates(payload);
            }
            return SettingAnswer(command, payload);
        }

        /// <summary>A Set stores its payload and answers as its Get; a Get answers the stored payload that starts with the Get's own payload (its index).
        /// A Get of an index the device does not hold is a malformed object (NACK); a setting never set is not supported.</summary>
        private byte[] SettingAnswer(EnapiCommand command, byte[] payload)
        {
            var commandType = command.GetCommandType();
            var name = Enum.GetName(commandType, command.CommandByte);
            if (name != null && name.StartsWith("ENAPI_SET_"))
            {
                var rest = name.Substring("ENAPI_SET_".Length);
                var getName = new[] { "ENAPI_" + rest, "ENAPI_GET_" + rest }.FirstOrDefault(n => Enum.IsDefined(commandType, n));
                if (getName == null) { return Build(EnapiBaseCommand.ENAPI_MESSAGE_NOT_SUPPORTED); }
                var getCode = Convert.ToByte(Enum.Parse(commandType, getName));
                var stored = Settings(command.ExtensionBytes, getCode);
                if (payload.Length > 0) { stored.RemoveAll(p => p.Length > 0 && p[0] == payload[0] && p.Length == payload.Length); }
                stored.Add(payload);
                return Build(command.ExtensionBytes, getCode, payload);
            }
            var values = Settings(command.ExtensionBytes, command.CommandByte);
            var value = values.LastOrDefault(p => p.Length >= payload.Length && p.Take(payload.Length).SequenceEqual(payload));
            if (value == null) { return Build(payload.Length > 0 ? EnapiBaseCommand.ENAPI_NACK : EnapiBaseCommand.ENAPI_MESSAGE_NOT_SUPPORTED); }
            return Build(command.ExtensionBytes, command.CommandByte, value);
        }

        private List<byte[]> Settings(byte[] extension, byte code)
        {
            var key = ByteHelper.BytesToHexString(extension ?? new byte[0]) + ByteHelper.ByteToHexString(code);
            if (!settings.TryGetValue(key, out var list)) { settings[key] = list = new List<byte[]>(); }
            return list;
        }

        private byte[] AutoLockAnswer() => Build(EnapiBaseCommand.ENAPI_AUTOLOCK, new[] { (byte)AutoLock, loggedInGroups });

        private void RestartAutoLock(byte[] key)
        {
            if (key.Length == 0)
            {
                loggedInGroups = 0;
                AutoLock = EnapiAutoLock.Locked;
            }
            else if (key.Length == 4)
            {
                var password = ByteHelper.BytesToBcdString(key, 4);
                var number = passwords.Where(p => p.Value == password).Select(p => p.Key).FirstOrDefault();
                loggedInGroups |= number > 0 ? (byte)(1 << (number - 1)) : (byte)0;
                AutoLock = number > 0 ? EnapiAutoLock.Unlocked : EnapiAutoLock.Locked;
            }
            else
            {
                AutoLock = key.SequenceEqual(ByteHelper.HexStringToBytes(AesKey).Take(key.Length)) ? EnapiAutoLock.Unlocked : EnapiAutoLock.LockedWrongKey;
            }
        }

        private byte[] ChangePassword(byte[] payload)
        {
            if (payload.Length != 9) { return Build(EnapiBaseCommand.ENAPI_NACK); }
            var number = payload[0];
            var changed = passwords.TryGetValue(number, out var old) && old == ByteHelper.BytesToBcdString(payload, 4, 1);
            if (changed) { passwords[number] = ByteHelper.BytesToBcdString(payload, 4, 5); }
            return Build(EnapiBaseCommand.ENAPI_CHANGE_PASSWORD, new[] { (byte)(changed ? 1 : 0), number }.Concat(payload.Skip(5)).ToArray());
        }

        private byte[] CertificateBody(byte[] payload)
        {
            const byte ok = 0, completed = 1, failed = 2;
            var status = failed;
            if (payload.Length >= 3 && certificateHeaders.TryGetValue(payload[0], out var header))
            {
                var data = certificates[payload[0]];
                if (ByteHelper.BytesToUnsignedShort(payload, 1) == data.Length)
                {
                    data.Write(payload, 3, payload.Length - 3);
                    var size = ByteHelper.BytesToUnsignedShort(header, 5);
                    status = data.Length < size ? ok : data.Length == size ? completed : failed;
                }
            }
            return Build(EnapiExtentionTable3Command.ENAPI_CA_FILE_BODY_RESP, new[] { status }.Concat(payload.Skip(1).Take(2)).ToArray());
        }

        private byte[] ApplyCertificates(byte[] payload)
        {
            if (payload.Length != 12) { return Build(EnapiBaseCommand.ENAPI_NACK); }
            var applied = true;
            for (byte type = 0; type < 3; type++)
            {
                var timestamp = ByteHelper.BytesToUnsignedInt(payload, type * 4u);
                if (timestamp == 0) { continue; }
                applied &= certificateHeaders.TryGetValue(type, out var header) && ByteHelper.BytesToUnsignedInt(header, 1) == timestamp
                    && certificates[type].Length == ByteHelper.BytesToUnsignedShort(header, 5);
            }
            if (applied)
            {
                for (var type = 0; type < 3; type++) { AppliedCertificateTimestamps[type] = ByteHelper.BytesToUnsignedInt(payload, (uint)type * 4); }
            }
            return Build(EnapiExtentionTable3Command.ENAPI_APPLY_CA_FILES_RESP, new[] { (byte)(applied ? 1 : 0) }.Concat(payload).ToArray());
        }

        /// <summary>ACK, then the addressed meter's answer: M-Bus identification number, sequence number, length and its answer objects.</summary>
        private List<byte[]> RadioAnswer(byte[] request)
        {
            var frame = new WmbusPacketizer().ProcessPacket(request, 1);
            if (frame?.TransportHeader == null) { return new List<byte[]> { Build(EnapiBaseCommand.ENAPI_NACK) }; }
            var answers = new List<byte[]> { Build(EnapiBaseCommand.ENAPI_ACK) };
            var payload = frame.PayloadBytes;
            var longHeader = frame.TransportHeader as MbusLongTransportHeader;
            var meter = Meters.FirstOrDefault(m => m.IdentificationNumber == (longHeader?.IdentificationNumber ?? MbusHelper.BytesToIdentificationNumber(payload, 4, 4)));
            if (meter == null) { return answers; }
            if (frame.TransportHeader.Mode == 5)
            {
                payload = MbusHelper.DecryptData(payload, ByteHelper.HexStringToBytes(meter.AesKey), frame.LinkHeader, frame.TransportHeader);
            }
            if (payload.Length < 11 || payload.Length < 11 + payload[10]) { return answers; }
            var objects = meter.Answer(payload.Skip(11).Take(payload[10]).ToArray())[0];
            var response = payload.Skip(4).Take(6).Concat(new[] { (byte)objects.Length }).Concat(objects).ToArray();
            answers.Add(meter.MeterData(MbusDeviceType.WATER, response, RadioExtraBytes()));
            return answers;
        }

        /// <summary>An Enapi data packet holding a wireless M-Bus frame this device sends as a meter, with the dongle's extra bytes.</summary>
        public byte[] MeterData(MbusDeviceType deviceType, byte[] payload, byte[] extraBytes)
        {
            WmbusPacket packet;
            lock (sync) { packet = radio.GenerateSendNoReplyPacket(IdentificationNumber, payload); }
            packet.LinkHeader.IdentificationNumber = IdentificationNumber;
            packet.LinkHeader.DeviceType = deviceType;
            return new[] { (byte)EnapiBaseCommand.ENAPI_DATA }.Concat(packet.ToBytes()).Concat(extraBytes).ToArray();
        }

        /// <summary>This device's telemetry as a meter sends it over radio: SND_NR, short transport header, plain records.</summary>
        public byte[] TelemetryFrame(string manufacturerCode, MbusDeviceType deviceType, byte version, byte[] records)
        {
            var packet = new WmbusPacket
            {
                LinkHeader = new MbusLinkHeader { PacketLength = Convert.ToUInt32(9 + 5 + records.Length), ControlField = 0x44, ManufacturerCode = manufacturerCode, IdentificationNumber = IdentificationNumber, Version = version, DeviceType = deviceType },
                TransportHeader = new MbusTransportHeader { NWK = (byte)MbusNWK.VariableLongFormat, AccessNumber = (byte)Interlocked.Increment(ref telemetryAccessNumber) },
                PayloadBytes = records
            };
            return packet.ToBytes();
        }

        /// <summary>An Enapi data packet holding this device's telemetry, with the dongle's extra bytes.</summary>
        public byte[] Telemetry(MbusDeviceType deviceType, byte version, byte[] records, byte[] extraBytes)
        {
            return new[] { (byte)EnapiBaseCommand.ENAPI_DATA }.Concat(TelemetryFrame("LAS", deviceType, version, records)).Concat(extraBytes).ToArray();
        }

        /// <summary>The bytes after a received frame in the UART output mode set: RSSI, M-Bus mode, frame format and frequency error, or RSSI alone.</summary>
        public byte[] RadioExtraBytes()
        {
            lock (sync)
            {
                var mode = (EnapiUartOutputMode)Settings(null, (byte)EnapiBaseCommand.ENAPI_UART_OUTPUT_MODE).Last()[0];
                if (mode == EnapiUartOutputMode.DongleFormatRssiNotInLengthWithMbusInfo)
                {
                    return new[] { (byte)Rssi, (byte)EnapiMbusModeOutputType.T, (byte)EnapiMbusFrameOutputFormat.A, (byte)2 };
                }
                return new[] { (byte)Rssi };
            }
        }

        public static byte[] Build(EnapiBaseCommand command, byte[] payload = null) => Build(null, (byte)command, payload);

        public static byte[] Build(EnapiExtentionTable3Command command, byte[] payload = null) => Build(EnapiCommand.ExtentionTable3Bytes, (byte)command, payload);

        /// <summary>One Enapi object: its command (with the length field of its table) and payload.</summary>
        public static byte[] Build(byte[] extension, byte code, byte[] payload = null)
        {
            payload = payload ?? new byte[0];
            var command = EnapiCommand.Create((extension ?? new byte[0]).Concat(new[] { code }).ToArray(), 0, (uint)payload.Length);
            return command.ToBytes().Concat(payload).ToArray();
        }
    }
}
