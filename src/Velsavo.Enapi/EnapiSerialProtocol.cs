/*
 * Sends and receives frames over a serial transport. It adds a CRC-16 (IBM) to outgoing data and
 * works out from the traffic whether incoming frames carry one. Connect sets up the transport and
 * subscribes the receive handler, which has to happen before any data is delivered. Query appends
 * the CRC, frames the bytes with EnapiHelper.EncodePacket and writes them one call at a time.
 * Incoming chunks are appended to a shared buffer, from which EnapiHelper.DecodePacket pulls every
 * complete frame; each frame is checked, stripped of its CRC when one matches, and passed on
 * through OnReceivedDataEvent.
 */
using Velsavo.Enapi.Exceptions;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using Velsavo.Serial;
using log4net;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Velsavo.Enapi
{
    /// <summary>
    /// Event handler argument for sent event notifying that some data was sent via Enapi serial protocol.
    /// </summary>
    public class EnapiSerialProtocolSentDataEventArgs : EventArgs
    {
        /// <summary>
        /// The bytes which were sent.
        /// </summary>
        public byte[] DataBytes { get; set; }
    }

    /// <summary>
    /// Event handler argument for received event notifying that some data was sent via Enapi serial protocol.
    /// </summary>
    public class EnapiSerialProtocolReceivedDataEventArgs : EventArgs
    {
        /// <summary>
        /// The bytes which were received.
        /// </summary>
        public byte[] DataBytes { get; set; }
    }

    /// <summary>
    /// Class that handles retransmission of data according to the Enapi serial protocol.
    /// </summary>
    public class EnapiSerialProtocol : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(EnapiSerialProtocol));

        /// <summary>
        /// Applies to the data plus its 2 CRC bytes before escaping, so the frame on the wire can
        /// be longer; e.g. 199 data bytes become 201 and are rejected.
        /// </summary>
        private const long DATA_PAYLOAD_MAXLENGTH = 200;

        /// <summary>
        /// Number of valid packets in a row, all with or all without CRC, needed to settle
        /// ShouldDecodeWithCrc.
        /// </summary>
        private const int NBR_OR_DECODED_PACKETS_FOR_CRC_DECISION = 3;

        public event EventHandler<EnapiSerialProtocolSentDataEventArgs> OnSentDataEvent;
        public event EventHandler<EnapiSerialProtocolReceivedDataEventArgs> OnReceivedDataEvent;

        /// <summary>
        /// Both semaphores allow one holder at a time: one serializes Query calls, the other
        /// serializes the receive handler. A Semaphore, unlike a Mutex, may be released from a
        /// thread other than the one that waited, which matters because Query releases after an
        /// await.
        /// </summary>
        private readonly Semaphore QueryingData = new Semaphore(1, 1);
        private readonly Semaphore ProcessingReceivedData = new Semaphore(1, 1);

        /// <summary>
        /// Holds received bytes across transport callbacks; DecodePacket trims it each time a frame
        /// completes.
        /// </summary>
        private MemoryStream ResponseBuffer;

        /// <summary>
        /// Length of the current run of valid packets that match LastDecodedPacketHadCrc.
        /// </summary>
        private int NbrOfValidDecodedPackets;
        private bool LastDecodedPacketHadCrc;
        /// <summary>
        /// Null while undecided, true once CRC is enforced, false once it is bypassed; once set,
        /// nothing in this class sets it back to null.
        /// </summary>
        private bool? ShouldDecodeWithCrc;

        internal AbstractSerialTransport Transport { get; private set; }

        internal bool Connected { get; private set; }

        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="transport">The transport to use.</param>
        public EnapiSerialProtocol(AbstractSerialTransport transport)
        {
            Logger.Info("Created for transport " + transport);

            Transport = transport;
            Connected = false;

            ResponseBuffer = new MemoryStream();

            NbrOfValidDecodedPackets = 0;
            LastDecodedPacketHadCrc = false;
            ShouldDecodeWithCrc = null;
        }

        /// <summary>
        /// Connect protocol to port using specified configuration.
        /// </summary>
        /// <param name="config">The serial configuration.</param>
        internal async Task<bool> Connect(SerialConfiguration config)
        {
            Logger.Info("Connect...");

            // The receive handler is subscribed only when transport setup succeeds; otherwise
            // Connected stays false.
            if (await Transport.SetupTransportAsync(config))
            {
                Transport.OnReceivedTransportData += Transport_ReceivedTransportData;
                Connected = true;
            }

            return Connected;
        }

        /// <summary>
        /// Disconnect from port.
        /// </summary>
        internal async Task<bool> Disconnect()
        {
            Logger.Info("Disconnecting...");
            try
            {
                // Connected is cleared only when cleanup succeeds; on failure the method returns
                // false and Connected keeps its value.
                await Transport.CleanupTransportAsync();
                Connected = false;
                return true;
            }
            catch (Exception e)
            {
                Logger.Warn("Failed closing port", e);
            }
            return false;
        }

        /// <summary>
        /// If we're being disposed then event handlers shouldn't remain active in memory -- we can no longer trust the local scope.
        /// </summary>
        public void Dispose()
        {
            OnSentDataEvent = null;
            OnReceivedDataEvent = null;
        }

        /// <summary>
        /// Query a Enapi dongle connected on the port.
        /// </summary>
        /// <param name="dataBytes">The data bytes to send.</param>
        public async Task Query(byte[] dataBytes)
        {
            var dataWithCrcStream = new MemoryStream();
            dataWithCrcStream.Write(dataBytes, 0, dataBytes.Length);
            // The CRC covers every data byte and is appended with the true byte-order flag, the
            // same order the receive side calls little endian; 10 data bytes become 12.
            var crcBytes = ByteHelper.UnsignedShortToBytes(Convert.ToUInt16(CrcHelper.Calc(CrcHelper.Algorithm.Crc16IBM, dataBytes, 0, Convert.ToUInt32(dataBytes.Length))), true);
            dataWithCrcStream.Write(crcBytes, 0, crcBytes.Length);
            dataBytes = dataWithCrcStream.ToArray();

            // The size check runs before the semaphore is taken, so an oversized call throws
            // without waiting.
            if (dataBytes.Length > DATA_PAYLOAD_MAXLENGTH)
            {
                throw new Exception("Too much data -- exceeds max limit of " + DATA_PAYLOAD_MAXLENGTH + " bytes");
            }

            // WaitOne blocks the calling thread synchronously until any earlier Query has
            // released.
            QueryingData.WaitOne();

            try
            {
                var encodedData = EnapiHelper.EncodePacket(dataBytes);

                await Transport.WriteTransportDataAsync(encodedData);

                try
                {
                    // Subscribers get the unescaped data with its CRC, not the framed bytes that
                    // were written.
                    OnSentDataEvent?.Invoke(this, new EnapiSerialProtocolSentDataEventArgs { DataBytes = dataBytes });
                }
                catch (Exception e)
                {
                    Logger.Warn("Opps... something died when invoking event handler: " + e.Message);
                }
            }
            finally
            {
                // Released even when the write throws, so later queries are not blocked.
                QueryingData.Release();
            }
        }

        private void Transport_ReceivedTransportData(object sender, byte[] data)
        {
            // Every transport chunk goes through this lock, so buffer appends and decoding never
            // overlap.
            ProcessingReceivedData.WaitOne();
            if (data != null && data.Length > 0)
            {
                ResponseBuffer.Write(data, 0, data.Length);

                byte[] packetBytes = null;
                do
                {
                    // One chunk can complete several frames, so decoding repeats until
                    // DecodePacket returns null.
                    packetBytes = EnapiHelper.DecodePacket(ResponseBuffer);
                    if (packetBytes != null && packetBytes.Length > 0)
                    {
                        bool packetIsValid = false;
                        bool validPacketHadCrc = false;

                        // CRC checking runs while the mode is undecided or enforced.
                        if (!ShouldDecodeWithCrc.HasValue || ShouldDecodeWithCrc.Value)
                        {
                            var packetCrcOffset = packetBytes.Length - 2;
                            // A packet of 2 bytes or fewer leaves packetIsValid false and is
                            // dropped without a log entry while this branch is active.
                            if (packetCrcOffset > 0)
                            {
                                var crc = Convert.ToUInt16(CrcHelper.Calc(CrcHelper.Algorithm.Crc16IBM, packetBytes, 0, Convert.ToUInt32(packetCrcOffset)));
                                var bufferCrc16LittleEndian = ByteHelper.BytesToUnsignedShort(packetBytes, Convert.ToUInt32(packetCrcOffset), true);
                                var bufferCrc16BigEndian = ByteHelper.BytesToUnsignedShort(packetBytes, Convert.ToUInt32(packetCrcOffset), false);

                                // The stored CRC is accepted in either byte order.
                                if (crc == bufferCrc16LittleEndian || crc == bufferCrc16BigEndian)
                                {
                                    packetIsValid = true;
                                    validPacketHadCrc = true;

                                    // The 2 CRC bytes are stripped before the packet is passed on.
                                    var packetWithCrcRemoved = new byte[packetBytes.Length - 2];
                                    System.Array.Copy(packetBytes, 0, packetWithCrcRemoved, 0, packetBytes.Length - 2);
                                    packetBytes = packetWithCrcRemoved;
                                }
                                else if (!ShouldDecodeWithCrc.HasValue)
                                {
                                    // While undecided, a CRC mismatch is treated as a packet sent
                                    // without CRC and is kept whole.
                                    packetIsValid = true;
                                    validPacketHadCrc = false;
                                }
                                else
                                {
                                    // Once CRC is enforced, a mismatching packet is logged and
                                    // dropped.
                                    Logger.Warn("Scrapped decoded packet due to invalid CRC: " + ByteHelper.BytesToHexString(packetBytes, 0, "", ""));
                                    packetIsValid = false;
                                    validPacketHadCrc = false;
                                }
                            }
                        }
                        else
                        {
                            // Once CRC is bypassed, packets pass unchanged, including any trailing
                            // bytes.
                            packetIsValid = true;
                            validPacketHadCrc = false;
                        }

                        if (packetIsValid)
                        {
                            if (!ShouldDecodeWithCrc.HasValue)
                            {
                                // A change of kind restarts the run; e.g. CRC, CRC, plain, CRC,
                                // CRC, CRC counts 1, 2, 1, 1, 2, 3 and enforces CRC at the sixth
                                // packet.
                                if (LastDecodedPacketHadCrc != validPacketHadCrc)
                                {
                                    NbrOfValidDecodedPackets = 0;
                                }

                                LastDecodedPacketHadCrc = validPacketHadCrc;
                                NbrOfValidDecodedPackets++;

                                if (NbrOfValidDecodedPackets >= NBR_OR_DECODED_PACKETS_FOR_CRC_DECISION)
                                {
                                    Logger.Info("Enough consecutive valid packets with/without CRC has been detected! From here on, CRC validation is " + (validPacketHadCrc ? "enforced" : "bypassed"));
                                    ShouldDecodeWithCrc = validPacketHadCrc;
                                }
                            }

                            try
                            {
                                // In CRC mode subscribers receive the packet without its CRC; an
                                // exception thrown by a subscriber is logged so decoding can go
                                // on.
                                OnReceivedDataEvent?.Invoke(this, new EnapiSerialProtocolReceivedDataEventArgs { DataBytes = packetBytes });
                            }
                            catch (Exception e)
                            {
                                Logger.Warn("Opps... processing of decoded packet failed: " + e.Message);
                            }
                        }
                    }
                }
                while (packetBytes != null);
            }
            ProcessingReceivedData.Release();
        }
    }
}
