using Velsavo.Enapi.Models;
using System;
using System.IO;

namespace Velsavo.Enapi
{
    /// <summary>
    /// A Enapi data packet, either command/request or response/reply packet(s).
    /// </summary>
    public class EnapiPacket
    {
        /// <summary>
        /// The command param for this packet, if available.
        /// </summary>
        public EnapiCommand Command { get; set; }

        /// <summary>
        /// The payload bytes for this packet, if any.
        /// </summary>
        public byte[] PayloadBytes { get; set; }

        /// <summary>
        /// The total packet bytes as sent or received.
        /// </summary>
        public byte[] PacketBytes { get; set; }

        /// <summary>
        /// Flag denoting if the decoded payload bytes starts with the encoded data object length field for this request.
        /// </summary>
        internal bool PayloadStartsWithLengthField { get; set; }

        /// <summary>
        /// Total length of this packet.
        /// </summary>
        public uint PacketLength
        {
            get
            {
                // Rebuilds the whole packet on every read, so the length always matches what
                // ToBytes returns at that moment.
                var bytes = ToBytes();
                if (bytes == null)
                {
                    // Only reached when there is no command and no stored packet bytes.
                    return 0;
                }

                return Convert.ToUInt32(bytes.Length);
            }
        }

        /// <summary>
        /// Decodes this packet into an array of encoded bytes.
        /// </summary>
        /// <returns>Decoded byte array</returns>
        public byte[] ToBytes()
        {
            if (Command == null)
            {
                // If we don't have a command then we're dealing with a packet that
                // we decoded from a stream -- so just return the received/decoded array
                return CloneBytes(PacketBytes);
            }

            // A null payload is written as zero bytes, so the packet may be the command bytes
            // alone.
            var data = PayloadBytes ?? new byte[0];
            using (var stream = new MemoryStream())
            {
                var commandBytes = Command.ToBytes(PayloadStartsWithLengthField);
                stream.Write(commandBytes, 0, commandBytes.Length);
                stream.Write(data, 0, data.Length);
                var packetBytes = stream.ToArray();

                // Stored bytes beyond the rebuilt length are carried over. For example, 10 rebuilt
                // bytes and a 14-byte PacketBytes append its last 4 bytes.
                if (PacketBytes != null && PacketBytes.Length > packetBytes.Length)
                {
                    stream.Write(PacketBytes, packetBytes.Length, PacketBytes.Length - packetBytes.Length);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Clone a byte array.
        /// </summary>
        /// <param name="bytes">The array to clone; may be null.</param>
        /// <returns>A new array with the same number of bytes, or null if <paramref name="bytes"/> is also null.</returns>
        private static byte[] CloneBytes(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            // A copy, so callers cannot change the stored PacketBytes through the returned array.
            var clonedBytes = new byte[bytes.Length];
            System.Array.Copy(bytes, clonedBytes, bytes.Length);
            return clonedBytes;
        }
    }
}
