/*
 * Frames and unframes packets on a byte stream delimited by 0x7e, and parses the extra routing
 * header that can come before routed data. EncodePacket wraps a payload in 0x7e flags and escapes
 * any 0x7e or 0x7d inside it. DecodePacket pulls the first complete frame out of a buffer, undoes
 * the escaping and leaves the unread tail in the buffer, so it can be called again as more bytes
 * arrive. DecodeDataExtraRoutingHeader reads a fixed 8-byte header and, for version 0x09, an
 * extension of variable length.
 */
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using Velsavo.Mbus;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Velsavo.Enapi
{
    /// <summary>
    /// Utility class with logic to decode/encode enapi packets
    /// </summary>
    public static class EnapiHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(EnapiHelper));

        /// <summary>
        /// Marks both the start and the end of a frame; inside a frame body it only appears
        /// escaped.
        /// </summary>
        public const byte PACKET_START_STOP_BYTE = 0x7e;
        /// <summary>
        /// Escape prefix: the byte after it is stored 0x20 lower than the real value, so a frame
        /// body never holds a raw 0x7e.
        /// </summary>
        public const byte ENCODED_BYTE = 0x7d;

        public static bool IsValidIdentifier(string identifier)
        {
            // True only when the string matches RegExHelper.Numeric() and is neither "FFFFFFFF"
            // nor "FFFF"; a null string makes Regex.IsMatch throw.
            if (Regex.IsMatch(identifier, RegExHelper.Numeric()) && identifier != "FFFFFFFF" && identifier != "FFFF")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads from bytesOffset a version byte, a 4-byte from address, an info byte and a 2-byte
        /// time value; HeaderSize tells the caller how many bytes were consumed.
        /// </summary>
        public static EnapiDataExtraRoutingHeader DecodeDataExtraRoutingHeader(byte[] bytes, uint bytesOffset)
        {
            var extraRoutingDataHeader = new EnapiDataExtraRoutingHeader();

            extraRoutingDataHeader.Version = bytes[bytesOffset];
            extraRoutingDataHeader.FromAddress = MbusHelper.BytesToIdentificationNumber(bytes, bytesOffset + 1, 4);
            extraRoutingDataHeader.InfoData = bytes[bytesOffset + 5];
            // Bits 4-6 give a step of 0..7, mapped to an RSSI of 100..79; e.g. InfoData 0x93 gives
            // step 1, RelativeRssi 97, HopCount 3 and ListeningNow true.
            var relativeRssi = (extraRoutingDataHeader.InfoData & 0x70) >> 4;
            extraRoutingDataHeader.RelativeRssi = Convert.ToByte(100 - (relativeRssi * 3));
            extraRoutingDataHeader.HopCount = Convert.ToByte(extraRoutingDataHeader.InfoData & 0x0F);
            extraRoutingDataHeader.ListeningNow = Convert.ToBoolean((extraRoutingDataHeader.InfoData & 0x80) >> 7);
            extraRoutingDataHeader.TimeToChange = ByteHelper.BytesToUnsignedShort(bytes, bytesOffset + 6, true);
            // The stored value is doubled, e.g. a raw 30 becomes 60.
            extraRoutingDataHeader.TimeToChange *= 2;
            extraRoutingDataHeader.HeaderSize = 8;
            // These defaults stay when there is no extension, or when it is too short to hold a
            // field.
            extraRoutingDataHeader.ListenDaysOfWeek = null;
            extraRoutingDataHeader.DataFromMicroRepeater = false;
            extraRoutingDataHeader.MainsConnected = false;
            extraRoutingDataHeader.ListenActiveReason = 0;
            extraRoutingDataHeader.CurrentTime = DateTime.MinValue;
            extraRoutingDataHeader.StartTime = 0xFFFF;

            // The extension is read only for version 0x09 and only when a length byte exists just
            // past the 8 fixed bytes.
            if (extraRoutingDataHeader.Version == 0x09 && bytes.Length > bytesOffset + 8)
            {
                bytesOffset = bytesOffset + 8;

                // Counts the extension bytes after this length byte: 2 for flags, then 4 for the
                // time (6 in all), then 2 for the start time (8 in all).
                var extensionLength = bytes[bytesOffset];

                if (extensionLength >= 2)
                {
                    var extensionFlags = ByteHelper.BytesToUnsignedShort(bytes, bytesOffset + 1, true);
                    // Flag bits 1-7 hold one bit per weekday, and bit i of the shifted value maps
                    // to DayOfWeek i; e.g. flags 0x0006 give Sunday and Monday.
                    var deviceDaysOfWeek = Convert.ToByte((extensionFlags & 0xFE) >> 1);
                    extraRoutingDataHeader.DataFromMicroRepeater = Convert.ToBoolean((extensionFlags & 0x100) >> 8);
                    extraRoutingDataHeader.MainsConnected = Convert.ToBoolean((extensionFlags & 0x200) >> 9);
                    extraRoutingDataHeader.ListenActiveReason = Convert.ToByte((extensionFlags & 0xFC00) >> 10);
                    var daysOfWeekList = new List<DayOfWeek>();
                    for (int i = 0; i < 7; i++)
                    {
                        if ((Convert.ToByte(1 << i) & deviceDaysOfWeek) != 0x00)
                        {
                            daysOfWeekList.Add((DayOfWeek)i);
                        }
                    }

                    // When no weekday bit is set, the field stays null rather than holding an
                    // empty array.
                    if (daysOfWeekList.Count > 0)
                    {
                        extraRoutingDataHeader.ListenDaysOfWeek = daysOfWeekList.ToArray();
                    }
                }

                if (extensionLength >= 6)
                {
                    extraRoutingDataHeader.CurrentTime = ByteHelper.BytesToDateTimeWithOffset(bytes, bytesOffset + 3);
                }

                if (extensionLength >= 8)
                {
                    extraRoutingDataHeader.StartTime = ByteHelper.BytesToUnsignedShort(bytes, bytesOffset + 7, true);
                }

                // HeaderSize becomes 8 plus extensionLength, e.g. 16 for an extension length of 8.
                extraRoutingDataHeader.HeaderSize = extraRoutingDataHeader.HeaderSize + extensionLength;
            }

            return extraRoutingDataHeader;
        }

        /// <summary>
        /// Example: 01 7E 02 becomes 7E 01 7D 5E 02 7E, and a 7D byte becomes 7D 5D.
        /// </summary>
        public static byte[] EncodePacket(byte[] packetBytes)
        {
            var encodedPacketStream = new MemoryStream();

            encodedPacketStream.WriteByte(PACKET_START_STOP_BYTE);

            foreach (var b in packetBytes)
            {
                switch (b)
                {
                    case PACKET_START_STOP_BYTE:
                    case ENCODED_BYTE:
                        encodedPacketStream.WriteByte(ENCODED_BYTE);
                        encodedPacketStream.WriteByte((byte)(b - 0x20));
                        break;
                    default:
                        encodedPacketStream.WriteByte(b);
                        break;
                }
            }

            encodedPacketStream.WriteByte(PACKET_START_STOP_BYTE);

            return encodedPacketStream.ToArray();
        }

        /// <summary>
        /// Returns null and leaves dataStream untouched when the buffer holds no complete frame, so
        /// partial data waits for the next call.
        /// </summary>
        public static byte[] DecodePacket(MemoryStream dataStream)
        {
            var bytes = dataStream.ToArray();

            MemoryStream packetStream = null;
            for (var i = 0; i < bytes.Length; i++)
            {
                // Bytes before the first 0x7e are skipped.
                if (packetStream == null)
                {
                    if (bytes[i] == PACKET_START_STOP_BYTE)
                    {
                        packetStream = new MemoryStream();
                    }
                    continue;
                }

                switch (bytes[i])
                {
                    case ENCODED_BYTE:
                        // When an escape is the last buffered byte, the loop ends and null is
                        // returned; the whole buffer, escape included, is kept for the next call.
                        if (i + 1 >= bytes.Length)
                        {
                            continue;
                        }

                        i++;
                        packetStream.WriteByte((byte)(bytes[i] + 0x20));
                        continue;

                    case PACKET_START_STOP_BYTE:
                        // An empty frame means two flags in a row, so the second flag acts as the
                        // start; e.g. 7E 7E 01 7E yields 01.
                        if (packetStream.Length <= 0)
                        {
                            continue;
                        }

                        // The buffer is replaced by the bytes after the closing flag, so the next
                        // call starts there, and the closing flag is not reused as the next start.
                        dataStream.SetLength(0);
                        if (i + 1 < bytes.Length)
                        {
                            dataStream.Write(bytes, i + 1, bytes.Length - i - 1);
                        }
                        return packetStream.ToArray();
                }

                packetStream.WriteByte(bytes[i]);
            }
            return null;
        }

    }
}
