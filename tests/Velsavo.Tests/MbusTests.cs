/*
 * Tests wired and wireless M-Bus handling: parsing long frames, reading data records, a full
 * request and answer over MbusSerialCommunicator, wireless frame parsing and mode-5 decryption,
 * reading back generated send-user-data and send-no-reply packets, refusing bad or partial frames,
 * keeping unknown records, and dropping repeated wireless frames. Every frame carries the same
 * Records payload, so AssertRecords checks the same three values whatever the transport or
 * encryption. Frames are written as grouped hex strings, and HexStringToBytes accepts the spaces
 * between groups.
 */
using System;
using System.Collections;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Velsavo.Helpers;
using Velsavo.Mbus;
using Velsavo.Mbus.Models;
using Velsavo.Mbus.Models.Datarecords;
using Velsavo.Serial;
using Velsavo.Stubs;
using Xunit;

namespace Velsavo.Tests
{
    public class MbusTests
    {
        // Temperature 21.50 °C, relative humidity 45.5 %, voltage 3300 mV
        private const string Records = "0265660802FB1AC70102FD46E40C";
        /// <summary>
        /// Sixteen-byte key used both to encrypt the test frame and by the decryption under test.
        /// </summary>
        private static readonly byte[] Key = ByteHelper.HexStringToBytes("000102030405060708090A0B0C0D0E0F");

        private static readonly byte[] WiredFrame = ByteHelper.HexStringToBytes(
            "681D1D68 0801 72 78563412 3330 01 1B 05 00 0000" + Records + "FC16");

        private static void AssertRecords(MbusDatarecordCollection records)
        {
            // FindRecord looks a record up by its class; temperature and humidity are compared to
            // three decimals.
            Assert.Equal(21.5, records.FindRecord<MbusExternalTemperatureDatarecord>().Temperature, 3);
            Assert.Equal(45.5, records.FindRecord<MbusRelativeHumidity16BitIntegerDatarecord>().RelativeHumidity, 3);
            Assert.Equal(3300, records.FindRecord<MbusVoltageDatarecord>().Voltage);
        }

        [Fact]
        public void WiredLongFrameIsParsedAndItsRecordsRead()
        {
            var packet = new MbusPacketizer().ProcessPacket(WiredFrame);

            Assert.Equal(0x08, packet.CField);
            Assert.Equal(1, packet.AField);
            var header = Assert.IsType<MbusLongTransportHeader>(packet.TransportHeader);
            Assert.Equal("12345678", header.IdentificationNumber);
            Assert.Equal("LAS", header.ManufacturerCode);
            AssertRecords(MbusHelper.ExtractAllDataRecords(packet.PayloadBytes));
            // ToBytes must reproduce the received bytes exactly, so parsing loses nothing.
            Assert.Equal(WiredFrame, packet.ToBytes());
        }

        [Fact]
        public async Task WiredMeterIsReadOverSerial()
        {
            var meter = new MbusMeterTransport(1, "12345678", ByteHelper.HexStringToBytes(Records));
            var communicator = new MbusSerialCommunicator(meter);
            // RunContinuationsAsynchronously keeps the awaiting test from resuming inside the
            // packetizer's event handler.
            var received = new TaskCompletionSource<MbusPacket>(TaskCreationOptions.RunContinuationsAsynchronously);
            communicator.Packetizer.OnReceivedPacketEvent += (sender, e) => received.TrySetResult(e.Packet);

            Assert.True(await communicator.ConnectAsync(new SerialConfiguration("mbus-meter-1", 2400)));
            await communicator.RequestClass2Data(1);
            var packet = await received.Task.WaitAsync(TimeSpan.FromSeconds(5));

            Assert.Equal(0x08, packet.CField);
            Assert.Equal("12345678", ((MbusLongTransportHeader)packet.TransportHeader).IdentificationNumber);
            AssertRecords(MbusHelper.ExtractAllDataRecords(packet.PayloadBytes));

            // A reconnect on the same transport is read as the first connect
            await communicator.DisconnectAsync();
            // A new source is needed because the first is already completed and TrySetResult would
            // ignore the second packet.
            received = new TaskCompletionSource<MbusPacket>(TaskCreationOptions.RunContinuationsAsynchronously);
            Assert.True(await communicator.ConnectAsync(new SerialConfiguration("mbus-meter-1", 2400)));
            await communicator.RequestClass2Data(1);
            Assert.Equal(0x08, (await received.Task.WaitAsync(TimeSpan.FromSeconds(5))).CField);
        }

        [Fact]
        public void WirelessFramesAreParsedAndDecrypted()
        {
            var packetizer = new WmbusPacketizer();
            var link = "44 3330 78563412 01 1B";

            // Same link header as the encrypted frame below, with an unencrypted transport header.
            var plain = packetizer.ProcessPacket(ByteHelper.HexStringToBytes("1C" + link + "7A 2A 00 0000" + Records));
            Assert.False(MbusHelper.IsPayloadEncrypted(plain.LinkHeader, plain.TransportHeader));
            AssertRecords(MbusHelper.ExtractAllDataRecords(plain.PayloadBytes));
            // A frame that differs only in the link header's device-type byte must come back as
            // CO_HEAT_COOLING.
            Assert.Equal(MbusDeviceType.CO_HEAT_COOLING, packetizer.ProcessPacket(ByteHelper.HexStringToBytes("1C 44 3330 78563412 01 0D 7A 2C 00 0000" + Records)).LinkHeader.DeviceType);

            // Mode 5: AES-128-CBC, IV = M, A, version, type, 8 x access number; 2F 2F leads the plain text
            var iv = ByteHelper.HexStringToBytes("3330 78563412 01 1B" + string.Concat(Enumerable.Repeat("2B", 8)));
            byte[] cipher;
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                // PaddingMode.None needs whole 16-byte blocks: the two leading bytes plus the 14
                // bytes of Records make exactly one block.
                cipher = aes.EncryptCbc(ByteHelper.HexStringToBytes("2F2F" + Records), iv, PaddingMode.None);
            }
            var frame = ByteHelper.HexStringToBytes("1E" + link + "7A 2B 00 1005").Concat(cipher).ToArray();

            var encrypted = packetizer.ProcessPacket(frame);
            Assert.True(MbusHelper.IsPayloadEncrypted(encrypted.LinkHeader, encrypted.TransportHeader));
            var decrypted = MbusHelper.DecryptData(encrypted.PayloadBytes, Key, encrypted.LinkHeader, encrypted.TransportHeader);
            // Records are read from offset 2, past the two bytes that lead the decrypted text.
            AssertRecords(MbusHelper.ExtractAllDataRecords(decrypted, 2));
        }

        [Fact]
        public void WirelessSendUserDataAndSendNoReplyAreReadBack()
        {
            var generator = new WmbusPacketizer();

            var sndUd = generator.GenerateSendUserDataPacket("12345678", ByteHelper.HexStringToBytes(Records), Key);
            var readUd = new WmbusPacketizer().ProcessPacket(sndUd.PacketBytes);
            Assert.Equal(0x43, readUd.LinkHeader.ControlField);
            var header = Assert.IsType<MbusLongTransportHeader>(readUd.TransportHeader);
            Assert.Equal(0x5B, header.NWK);
            Assert.Equal("12345678", header.IdentificationNumber);
            Assert.Equal(5, header.Mode);
            var decrypted = MbusHelper.DecryptData(readUd.PayloadBytes, Key, readUd.LinkHeader, readUd.TransportHeader);
            // Payloads from the generator hold their records from offset 4, in both the encrypted
            // and the plain packet.
            AssertRecords(MbusHelper.ExtractAllDataRecords(decrypted, 4));

            var sndNr = generator.GenerateSendNoReplyPacket("12345678", ByteHelper.HexStringToBytes(Records));
            var readNr = new WmbusPacketizer().ProcessPacket(sndNr.PacketBytes);
            Assert.Equal(0x44, readNr.LinkHeader.ControlField);
            Assert.Equal(0x7A, readNr.TransportHeader.NWK);
            AssertRecords(MbusHelper.ExtractAllDataRecords(readNr.PayloadBytes, 4));
        }

        [Fact]
        public void WiredFrameWithBadChecksumOrCutShortIsNotTaken()
        {
            // Cloned so the shared WiredFrame stays intact; in a long frame the second-to-last
            // byte is the checksum, ahead of the stop byte.
            var badChecksum = (byte[])WiredFrame.Clone();
            badChecksum[badChecksum.Length - 2]++;
            Assert.Null(new MbusPacketizer().ProcessPacket(badChecksum));
            // Dropping the last byte leaves the frame incomplete, so it is not taken either.
            Assert.Null(new MbusPacketizer().ProcessPacket(WiredFrame.Take(WiredFrame.Length - 1).ToArray()));

            // A frame arriving in parts is taken once complete; a bad one is dropped from the buffer
            var packetizer = new MbusPacketizer();
            // The bad frame enters the buffer first; the good frame, split after ten bytes, is
            // only recognised if the bad bytes were dropped.
            Assert.Null(packetizer.ProcessReceivedData(badChecksum));
            Assert.Null(packetizer.ProcessReceivedData(WiredFrame.Take(10).ToArray()));
            Assert.NotNull(packetizer.ProcessReceivedData(WiredFrame.Skip(10).ToArray()));
        }

        [Fact]
        public void UnknownRecordsAreKeptAndSkippedByTheirLength()
        {
            // Volume as 8-digit BCD and as a 2-byte variable-length BCD number: no class for either
            var records = MbusHelper.ExtractAllDataRecords(ByteHelper.HexStringToBytes("0C1378563412 0D13C23412" + Records));

            // Each unknown record keeps its raw data bytes, and its length still lets the records
            // after it be read.
            Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, Assert.IsType<UnknownMbusBaseDatarecord>(records[0]).UnknownData);
            Assert.Equal(new byte[] { 0xC2, 0x34, 0x12 }, Assert.IsType<UnknownMbusBaseDatarecord>(records[1]).UnknownData);
            AssertRecords(records);
            // FindRecord throws, rather than returning null, when no record of that class is
            // present.
            Assert.Throws<Exception>(() => records.FindRecord<MbusBusCurrentDatarecord>());
        }

        [Fact]
        public void RecordsWithUnsetClockOrNonDecimalDigitsAreRead()
        {
            // Date and time (type F, then type I) of a meter whose clock was never set; a 12-digit BCD counter with its sign nibble
            var records = MbusHelper.ExtractAllDataRecords(ByteHelper.HexStringToBytes("046D00000000 066D000000000000 0EFD3A2301000000F0" + Records));

            // A clock that was never set reads as DateTime.MinValue instead of throwing, for both
            // date-time formats.
            Assert.Equal(DateTime.MinValue, records.FindRecord<MbusDateTimeFormatFDatarecord>().DateTime);
            Assert.Equal(DateTime.MinValue, records.FindRecord<MbusDateTimeFormatIDatarecord>().DateTime);
            Assert.NotNull(records.FindRecord<MbusDimensionless12DigitBcdDatarecord>());
            AssertRecords(records);

            // GetTypeValues returns the scale factors as strings; the first one for pressure is
            // "0.001".
            MbusVif.GetTypeValues(MbusVifType.PRESSURE, out ArrayList values, out string unit);
            Assert.Equal("0.001", values[0]);
        }

        [Fact]
        public void RepeatedWirelessFrameIsDropped()
        {
            var packetizer = new WmbusPacketizer();
            var frame = ByteHelper.HexStringToBytes("1C 44 3330 78563412 01 1B 7A 2A 00 0000" + Records);

            // The first frame is taken and round-trips byte for byte, the identical frame is
            // dropped as a repeat, and a changed access number makes it new again.
            var first = packetizer.ProcessPacket(frame);
            Assert.NotNull(first);
            Assert.Equal(frame, first.ToBytes());
            Assert.Null(packetizer.ProcessPacket(frame));

            frame[11] = 0x2B; // next access number
            Assert.NotNull(packetizer.ProcessPacket(frame));
        }
    }
}
