using Velsavo.Enapi.Exceptions;
using Velsavo.Enapi.Models;
using Velsavo.Enapi.QueryObjects;
using Velsavo.Enapi.Resources;
using Velsavo.Helpers;
using Velsavo.Mbus;
using log4net;
using System;
using System.IO;
using System.Linq;

namespace Velsavo.Enapi
{
    /// <summary>
    /// Event handler argument for generated packet events for a Enapi packet.
    /// </summary>
    public class EnapiPacketizerGeneratedPacketEventArgs : EventArgs
    {
        /// <summary>
        /// The Enapi packet that was generated.
        /// </summary>
        public EnapiPacket Packet { get; set; }
    }

    /// <summary>
    /// Event handler argument for received event notifying that a Enapi response packet was sent back in response to a query/request.
    /// </summary>
    public class EnapiPacketizerReceivedResponsePacketEventArgs : EventArgs
    {
        /// <summary>
        /// The total packet that was received and as a result of an Enapi request query.
        /// </summary>
        public byte[] PacketBytes { get; set; }

        /// <summary>
        /// If processing of a response fails an exception object is set to deliver as much of the parsed output as possible anyway.
        /// </summary>
        public Exception ResponseParseException { get; set; }
    }

    /// <summary>
    /// Event handler argument for received event notifying that a Enapi packet was received.
    /// </summary>
    public class EnapiPacketizerReceivedPacketEventArgs : EventArgs
    {
        /// <summary>
        /// The Enapi packet that was received.
        /// </summary>
        public EnapiPacket Packet { get; set; }
    }

    /// <summary>
    /// Event handler argument for received event notifying that a Special extended debug packet was received.
    /// </summary>
    public class EnapiPacketizerReceivedExtendedDebugPacketEventArgs : EventArgs
    {
        /// <summary>
        /// The Enapi extended debug command param of this packet.
        /// </summary>
        public EnapiExtentionTable41Command Command { get; set; }

        /// <summary>
        /// The Enapi extended debug data which was included in the packet.
        /// </summary>
        public EnapiExtendedDebugData ExtendedDebugData { get; set; }

        /// <summary>
        /// The total packet that was received and containing the Enapi extended debug packet.
        /// </summary>
        public byte[] PacketBytes { get; set; }
    }

    /// <summary>
    /// Event handler argument for received event notifying that a Enapi response version object was received.
    /// </summary>
    public class EnapiPacketizerReceivedResponseVersionEventArgs : EventArgs
    {
        /// <summary>
        /// The Enapi packet version as responed in a response object.
        /// </summary>
        public EnapiVersion Version { get; set; }

        /// <summary>
        /// The total packet that was received and containing the version response.
        /// </summary>
        public byte[] PacketBytes { get; set; }
    }

    /// <summary>
    /// Enapi Packetizer which is responsible for generating Enapi packets of commands and its corresponding data  and
    /// for parsing received Enapi packets of data.
    /// </summary>
    public class EnapiPacketizer : IDisposable
    {
        /// <summary>
        /// All handlers run synchronously on the calling thread. Every raise site catches and logs
        /// handler exceptions, so a failing subscriber never aborts generation or parsing.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(EnapiPacketizer));

        public event EventHandler<EnapiPacketizerGeneratedPacketEventArgs> OnGeneratedPacketEvent;
        public event EventHandler<EnapiPacketizerReceivedPacketEventArgs> OnReceivedPacketEvent;
        public event EventHandler<EnapiPacketizerReceivedResponsePacketEventArgs> OnReceivedResponsePacketEvent;
        public event EventHandler<EnapiPacketizerReceivedResponseVersionEventArgs> OnReceivedResponseVersionEvent;
        public event EventHandler<EnapiPacketizerReceivedExtendedDebugPacketEventArgs> OnReceivedExtendedDebugPacketEvent;

        /// <summary>
        /// Pending-query state is set by either GenerateQueryObjectsPayload overload and cleared
        /// once a matching response is processed. Each new query overwrites it, so only the most
        /// recent query can be answered.
        /// </summary>
        private AbstractEnapiQueryObject[] LastQueriedObjects;
        private byte[] LastQueriedIdentificationNumber;
        private byte[] LastQueriedSequenceNumber;

        /// <summary>
        /// Class constructor.
        /// </summary>
        public EnapiPacketizer()
        {
            LastQueriedObjects = null;
            LastQueriedIdentificationNumber = null;
            LastQueriedSequenceNumber = null;
        }

        /// <summary>
        /// If we're being disposed then event handlers shouldn't remain active in memory -- we can no longer trust the local scope.
        /// </summary>
        public void Dispose()
        {
            // With all subscribers dropped, later packets are still parsed and returned but raise
            // nothing.
            OnGeneratedPacketEvent = null;
            OnReceivedPacketEvent = null;
            OnReceivedResponsePacketEvent = null;
            OnReceivedResponseVersionEvent = null;
            OnReceivedExtendedDebugPacketEvent = null;
        }

        /// <summary>
        /// Generate a new datagram packet according to the Enapi specification, with the key bytes placed ahead of the payload.
        /// 
        /// If no key bytes are set a new zeroed key byte array is generated.
        /// </summary>
        /// <param name="payloadBytes">The raw payload bytes to embed in the datagram packet.</param>
        /// <param name="keyBytes">The key bytes to embed ahead of the payload bytes, may be null.</param>
        public EnapiPacket GenerateDataPacket(byte[] payloadBytes, byte[] keyBytes = null)
        {
            var clearText = new MemoryStream();
            if (keyBytes != null)
            {
                // The key block is fixed at 16 bytes; any other length is rejected before anything
                // is written.
                if (keyBytes.Length != 16)
                {
                    throw new ArgumentException(Resources.Enapi.InvalidEncryptionKeyLength);
                }
            }
            else
            {
                // Without a key, 16 zero bytes are still written so the payload always starts at
                // the same offset.
                keyBytes = new byte[16];
                for (int i = 0; i < keyBytes.Length; i++)
                {
                    keyBytes[i] = 0x00;
                }
            }
            clearText.Write(keyBytes, 0, keyBytes.Length);
            clearText.Write(payloadBytes, 0, payloadBytes.Length);

            // The datagram length covers key plus payload, e.g. a 10-byte payload gives a length
            // of 26.
            return GeneratePacket(EnapiCommand.Create(EnapiBaseCommand.Datagram, Convert.ToUInt32(clearText.Length)), clearText.ToArray());
        }

        /// <summary>
        /// Generate a new raw wmbus data packet according to the Enapi specification.
        /// </summary>
        /// <param name="wmbusPacketBytes">The raw wmbus data packet to embed in the packet.</param>
        public EnapiPacket GenerateRawMbusDataPacket(byte[] wmbusPacketBytes, byte[] keyBytes = null)
        {
            // The wmbus bytes are flagged as starting with their own length field.
            return GeneratePacket(EnapiCommand.Create(EnapiBaseCommand.ENAPI_RAW_MBUS_DATA, Convert.ToUInt32(wmbusPacketBytes.Length)),
                                  wmbusPacketBytes,
                                  true);
        }

        /// <summary>
        /// Try to generate Enapi payload bytes for specified query objects when sending wired packets.
        /// </summary>
        /// <param name="queryObjects">List of query objects to encode.</param>
        /// <returns>Encoded payload bytes for this object,</returns>
        public byte[] GenerateQueryObjectsPayload(EnapiVersion version, AbstractEnapiQueryObject[] queryObjects)
        {
            var objectBytes = new MemoryStream();
            foreach (var queryObject in queryObjects)
            {
                var bytes = queryObject.GenerateRequest(version);
                objectBytes.Write(bytes, 0, bytes.Length);
            }

            // Clearing the identification and sequence numbers means only the overload without an
            // identification number can accept the reply, since the other requires a stored
            // sequence number.
            LastQueriedSequenceNumber = null;
            LastQueriedIdentificationNumber = null;
            LastQueriedObjects = queryObjects;
            return objectBytes.ToArray();
        }

        /// <summary>
        /// Try to generate Enapi payload bytes for specified query objects.
        /// </summary>
        /// <param name="queryObjects">List of query objects to encode.</param>
        /// <returns>Encoded payload bytes for this object.</returns>
        public byte[] GenerateQueryObjectsPayload(EnapiVersion version, string identificationNumber, AbstractEnapiQueryObject[] queryObjects)
        {
            var payload = new MemoryStream();

            // Request layout: identification number bytes, two sequence bytes, one length byte,
            // then the encoded query objects.
            var identificationNumberBytes = MbusHelper.IdentificationNumberToBytes(identificationNumber);
            payload.Write(identificationNumberBytes, 0, identificationNumberBytes.Length);

            var sequenceNumberBytes = new byte[2];
            // The sequence number is random per query and is compared against the reply to pair it
            // with this request.
            new Random().NextBytes(sequenceNumberBytes);
            // Sequence bytes equal to the escape or start/stop byte are shifted by 5 to keep them
            // apart from those framing values.
            if (sequenceNumberBytes[0] == EnapiHelper.ENCODED_BYTE || sequenceNumberBytes[0] == EnapiHelper.PACKET_START_STOP_BYTE) { sequenceNumberBytes[0] += 0x05; }
            if (sequenceNumberBytes[1] == EnapiHelper.ENCODED_BYTE || sequenceNumberBytes[1] == EnapiHelper.PACKET_START_STOP_BYTE) { sequenceNumberBytes[1] += 0x05; }
            payload.Write(sequenceNumberBytes, 0, sequenceNumberBytes.Length);

            var objectBytes = new MemoryStream();
            foreach (var queryObject in queryObjects)
            {
                var bytes = queryObject.GenerateRequest(version);
                objectBytes.Write(bytes, 0, bytes.Length);
            }

            var objectsArrayBytes = objectBytes.ToArray();
            // A single byte carries the objects' length, so the encoded objects are expected to
            // fit in 0 to 255 bytes.
            payload.WriteByte((byte)objectsArrayBytes.Length);
            payload.Write(objectsArrayBytes, 0, objectsArrayBytes.Length);

            // Stored only after the whole payload is built, so an exception from GenerateRequest
            // leaves the previous pending query in place.
            LastQueriedSequenceNumber = sequenceNumberBytes;
            LastQueriedIdentificationNumber = identificationNumberBytes;
            LastQueriedObjects = queryObjects;
            return payload.ToArray();
        }

        /// <summary>
        /// Generate an Enapi data packet based on the command x-flag, the data length field and using specified data.
        /// </summary>
        /// <param name="command">The enapi command which is embedded as the command part of the packet.</param>
        /// <param name="data">The data which is inserted after the command prefix and before optional length field number(s).</param>
        private EnapiPacket GeneratePacket(EnapiCommand command, byte[] data = null, bool payloadStartsWithLengthField = false)
        {
            var packet = new EnapiPacket
            {
                Command = command,
                PayloadBytes = data,
                PayloadStartsWithLengthField = payloadStartsWithLengthField
            };

            packet.PacketBytes = packet.ToBytes();

            try
            {
                OnGeneratedPacketEvent?.Invoke(this, new EnapiPacketizerGeneratedPacketEventArgs { Packet = packet });
            }
            catch (Exception e)
            {
                Logger.Warn("Opps -- failed publishing event!", e);
            }

            return packet;
        }

        /// <summary>
        /// Process a received Enapi packet.
        /// </summary>
        /// <param name="packetBytes">Enapi packet bytes.</param>
        /// <param name="offset">Offset into <paramref name="packetBytes"/> to the packet to decode.</param>
        public EnapiPacket ProcessReceivedPacket(byte[] packetBytes, uint offset = 0)
        {
            return ProcessPacket(packetBytes, offset);
        }

        /// <summary>
        /// Process a received Enapi packet with known total length.
        /// </summary>
        /// <param name="packetBytes">Enapi packet bytes.</param>
        /// <param name="offset">Offset into <paramref name="packetBytes"/> to the packet to decode.</param>
        public EnapiPacket ProcessPacket(byte[] packetBytes, uint offset = 0)
        {
            // Null input or an offset at or past the end yields null rather than an exception.
            if (packetBytes == null || offset >= packetBytes.Length)
            {
                return null;
            }

            try
            {
                // PacketBytes therefore holds every byte from offset to the end of the buffer.
                var totalPacketLength = Convert.ToUInt32(packetBytes.Length) - offset;
                var command = EnapiCommand.Create(packetBytes, offset, 0);
                if (command == null)
                {
                    return null;
                }

                // The payload length is rechecked against the buffer using the receive-side length
                // field from GetReceivedLengthField.
                command.RevalidatePayloadLength(packetBytes, offset, GetReceivedLengthField(command));

                var payloadOffset = offset + command.HeaderLength;
                // A header or payload length that runs past the buffer end yields null rather than
                // a partial copy.
                if (payloadOffset > packetBytes.Length || command.PayloadLength > packetBytes.Length - payloadOffset)
                {
                    return null;
                }

                var payloadBytes = new byte[command.PayloadLength];
                Array.Copy(packetBytes, payloadOffset, payloadBytes, 0, command.PayloadLength);

                var totalPacketBytes = new byte[totalPacketLength];
                Array.Copy(packetBytes, offset, totalPacketBytes, 0, totalPacketLength);

                var packet = new EnapiPacket
                {
                    Command = command,
                    PayloadBytes = payloadBytes,
                    PacketBytes = totalPacketBytes,
                };

                // Command bytes that map to EnapiExtentionTable41Command go only to the extended
                // debug event; all others go only to OnReceivedPacketEvent.
                if (command.TryGetCommandByteAsEnum<EnapiExtentionTable41Command>() != null)
                {
                    ProcessDecodedExtendedDebugPacket(packet);
                }
                else
                {
                    ProcessDecodedPacket(packet);
                }

                return packet;
            }
            catch (Exception e)
            {
                // Any failure, including one from EnapiExtendedDebugData.Create, is logged and
                // reported as null.
                Logger.Warn("Opps... processing of decoded packet failed: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Get specific length field to use for received packet.
        /// </summary>
        /// <param name="command">Command for this packet.</param>
        /// <returns>Length field to use.</returns>
        private static EnapiLengthField GetReceivedLengthField(EnapiCommand command)
        {
            // Received Datagram and FormattedDatagram packets are treated as having no length
            // field, whatever the command's own LengthField holds.
            if (command.GetCommandType() == typeof(EnapiBaseCommand))
            {
                switch (command.CommandByte)
                {
                    case (byte)EnapiBaseCommand.Datagram:
                    case (byte)EnapiBaseCommand.FormattedDatagram:
                        {
                            return EnapiLengthField.ENAPI_LENGTH_FIELD_NONE;
                        }
                }
            }

            return command.LengthField;
        }

        /// <summary>
        /// Process the base payload of an incoming packet and publish the encapsulated in a response packet received event.
        /// </summary>
        /// <param name="packet">Enapi packet that was received.</param>
        private void ProcessDecodedPacket(EnapiPacket packet)
        {
            try
            {
                OnReceivedPacketEvent?.Invoke(this, new EnapiPacketizerReceivedPacketEventArgs { Packet = packet });
            }
            catch (Exception e)
            {
                Logger.Warn("Opps -- failed publishing base packet event!", e);
            }
        }

        /// <summary>
        /// Process the payload of an incoming extended debug packet and publish the encapsulated in a received event.
        /// </summary>
        /// <param name="packet">Enapi extended debug packet that was received.</param>
        private void ProcessDecodedExtendedDebugPacket(EnapiPacket packet)
        {
            var command = packet.Command.GetCommandByteAsEnum<EnapiExtentionTable41Command>();
            // Parsed outside the try below, so a parse failure propagates to ProcessPacket and no
            // event is raised.
            var payload = EnapiExtendedDebugData.Create(packet.PayloadBytes, 0);

            try
            {
                OnReceivedExtendedDebugPacketEvent?.Invoke(this, new EnapiPacketizerReceivedExtendedDebugPacketEventArgs
                {
                    Command = command,
                    ExtendedDebugData = payload,
                    PacketBytes = packet.PacketBytes
                });
            }
            catch (Exception e)
            {
                Logger.Warn("Opps -- failed publishing event!", e);
            }
        }

        /// <summary>
        /// Try to process the payload of an incoming packet as a reply to a re-query and publish the encapsulated
        /// QueryObject/ResponseObjects in a received response event.
        /// </summary>
        /// <param name="version">Enapi version used for this message.</param>
        /// <param name="payloadBytes">Payload of received packet.</param>
        /// <param name="packetBytes">Entire received packet including all headers and encoding bytes.</param>
        public bool ProcessQueryObjectsPayloadResponse(EnapiVersion version, byte[] payloadBytes, byte[] packetBytes)
        {
            // Any pending query is accepted here, with no identification or sequence check, and
            // the whole payload is parsed from offset 0.
            if (LastQueriedObjects != null && LastQueriedObjects.Length > 0)
            {
                Exception errorDuringObjectProcessing = null;
                uint length = Convert.ToUInt32(payloadBytes.Length);

                try
                {
                    ProcessQueryObjectsPayloadResponse(version, payloadBytes, 0, length, packetBytes);
                }
                catch (Exception e)
                {
                    Logger.Warn("Failed parsing query object(s)", e);
                    errorDuringObjectProcessing = e;
                }

                // Pending state is cleared even if parsing failed, so a late or repeated reply is
                // not matched against the same query again.
                LastQueriedObjects = null;
                LastQueriedIdentificationNumber = null;
                LastQueriedSequenceNumber = null;

                // Subscribers receive the parse exception, if any, together with the packet; true
                // is returned either way.
                try
                {
                    OnReceivedResponsePacketEvent?.Invoke(this, new EnapiPacketizerReceivedResponsePacketEventArgs
                    {
                        PacketBytes = packetBytes,
                        ResponseParseException = errorDuringObjectProcessing,
                    });
                }
                catch (Exception e)
                {
                    Logger.Warn("Opps -- failed publishing event!", e);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Try to process the payload of an incoming packet as a reply to a re-query and publish the encapsulated
        /// QueryObject/ResponseObjects in a received response event.
        /// </summary>
        /// <returns>True if packet as processed to something known.</returns>
        /// <param name="version">Enapi version used for this message.</param>
        /// <param name="identificationNumber">Meter identification number of the meter being connected to.</param>
        /// <param name="payloadBytes">Payload of a received packet.</param>
        /// <param name="packetBytes">Entire received packet including all headers and encoding bytes.</param>
        public bool ProcessQueryObjectsPayloadResponse(EnapiVersion version, string identificationNumber, byte[] payloadBytes, byte[] packetBytes)
        {
            // 11 bytes is the minimum for the fixed response header: 4 leading bytes, the
            // identification number at 4 to 7, the sequence number at 8 to 9 and the object length
            // at 10. Objects start at 11.
            if (LastQueriedSequenceNumber != null && payloadBytes.Length >= 11)
            {
                var responseIdentificationNumber = MbusHelper.BytesToIdentificationNumber(payloadBytes, 4, 4);
                // Replies for another meter or with a different sequence number are ignored, and
                // the pending query stays in place.
                if (identificationNumber.Equals(responseIdentificationNumber) && ByteHelper.MatchesSubArray(payloadBytes, 8, LastQueriedSequenceNumber))
                {
                    var offset = 11u;
                    // The private overload checks offset plus this length against the payload and
                    // skips parsing if it runs past the end.
                    var length = Convert.ToUInt32(payloadBytes[10]);

                    Exception errorDuringObjectProcessing = null;
                    try
                    {
                        ProcessQueryObjectsPayloadResponse(version, payloadBytes, offset, length, packetBytes);
                    }
                    catch (Exception e)
                    {
                        Logger.Warn("Failed parsing query object(s)", e);
                        errorDuringObjectProcessing = e;
                    }

                    LastQueriedObjects = null;
                    LastQueriedIdentificationNumber = null;
                    LastQueriedSequenceNumber = null;

                    try
                    {
                        OnReceivedResponsePacketEvent?.Invoke(this, new EnapiPacketizerReceivedResponsePacketEventArgs
                        {
                            PacketBytes = packetBytes,
                            ResponseParseException = errorDuringObjectProcessing,
                        });
                    }
                    catch (Exception e)
                    {
                        Logger.Warn("Opps -- failed publishing event!", e);
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Processes the received response by identifying which object it was a response to, extract the response value
        /// and then let the orginal query object process the response value and publish events for it.
        /// </summary>
        /// <param name="version">Enapi version used for this message.</param>
        /// <param name="dataBytes">The payload encapsulated in the Enapi data block/content of the packet.</param>
        /// <param name="offset">Offset into <paramref name="dataBytes"/> where to get bytes to process as payload.</param>
        /// <param name="nbrOfBytes">Number of bytes available for processing from <paramref name="dataBytes"/>.</param>
        /// <param name="packetBytes">Entire received packet including all headers and encoding bytes.</param>
        private bool ProcessQueryObjectsPayloadResponse(EnapiVersion version, byte[] dataBytes, uint offset, uint nbrOfBytes, byte[] packetBytes)
        {
            if (LastQueriedObjects != null)
            {
                // e.g. offset 11 with length 20 needs at least 31 bytes.
                if (dataBytes != null && dataBytes.Length >= (offset + nbrOfBytes))
                {
                    uint totalNbrOfBytesProcessed = 0;
                    // Each object consumes its own response from the shared buffer in the order
                    // the requests were written, so reply order must match query order.
                    foreach (var queryObject in LastQueriedObjects)
                    {
                        var nbrOfBytesProcessed = queryObject.ProcessResponse(version, dataBytes, offset + totalNbrOfBytesProcessed);
                        totalNbrOfBytesProcessed += nbrOfBytesProcessed;
                    }

                    // A length mismatch is only logged; values already parsed by the objects are
                    // kept.
                    if (nbrOfBytes != totalNbrOfBytesProcessed)
                    {
                        Logger.Warn("There are " + (nbrOfBytes - totalNbrOfBytesProcessed) + " bytes left unprocessed in the total object response!");
                    }

                    // Raised after all objects are processed; only the first GetEnapiVersion among
                    // the queried objects is reported.
                    var getMeterVersionObject = LastQueriedObjects.Where(t => t is GetEnapiVersion).FirstOrDefault() as GetEnapiVersion;
                    if (getMeterVersionObject != null)
                    {
                        try
                        {
                            OnReceivedResponseVersionEvent?.Invoke(this, new EnapiPacketizerReceivedResponseVersionEventArgs
                            {
                                Version = getMeterVersionObject.Version,
                                PacketBytes = packetBytes
                            });
                        }
                        catch (Exception e)
                        {
                            Logger.Warn("Opps -- failed publishing event!", e);
                        }
                    }

                    return true;
                }
            }
            return false;
        }
    }
}
