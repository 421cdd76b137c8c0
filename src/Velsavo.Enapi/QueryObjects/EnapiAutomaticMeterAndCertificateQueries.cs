/*
 * Wraps device commands as query objects. Each one's GenerateRequest writes a command header and
 * any fixed payload, and its ProcessResponse validates the reply and decodes the payload into
 * properties. The two boolean settings and the certificate file header come as get/set pairs: the
 * set class inherits from the get class and replaces only GenerateRequest. A set reply is
 * therefore parsed as the matching get reply, and the decoded values overwrite the ones that were
 * sent. The certificate commands read file headers and timestamps, write a header, send a file
 * body in chunks of at most 160 bytes, and apply files by timestamp.
 */
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using System;
using System.IO;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Returns the Enapi device's automatic meter list clearance.
    /// </summary>
    internal class GetEnapiAutomaticMeterListClear : AbstractEnapiQueryObject
    {
        /// <summary>
        /// The automatic meter list clearance.
        /// </summary>
        public bool Enabled { get; protected set; }

        /// <summary>
        /// A read sends only the command header, with no payload.
        /// </summary>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            return GenerateRequestMemoryStream(EnapiCommand.Create(
                EnapiExtentionTable1Command.ENAPI_AUTOMATIC_METER_LIST_CLEAR
                )).ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            // The reply must carry the list clearance command, and the 1 passed last matches the
            // single flag byte read below.
            var headerResponseDataLength = ValidateResponseData(
                dataBytes, dataBytesOffset, EnapiCommand.Create(
                    EnapiExtentionTable1Command.ENAPI_AUTOMATIC_METER_LIST_CLEAR, 0
                    ), out uint headerIndexOfPayload, 1
                );

            // Convert.ToBoolean treats any nonzero byte as true, so only 0 means disabled.
            Enabled = Convert.ToBoolean(dataBytes[headerIndexOfPayload]);

            return headerResponseDataLength;
        }
    }

    /// <summary>
    /// Sets the Enapi device's automatic meter list clearance.
    /// <para>Throws an exception if the command fails.</para>
    /// </summary>
    internal class SetEnapiAutomaticMeterListClear : GetEnapiAutomaticMeterListClear
    {
        /// <summary>
        /// Returns a new <see cref="SetEnapiAutomaticMeterListClear"/> object.
        /// </summary>
        /// <param name="enabled">The automatic meter list clearance.</param>
        internal SetEnapiAutomaticMeterListClear(bool enabled)
        {
            // Only the value to send is stored here; the inherited ProcessResponse later
            // overwrites Enabled with the value the device reports back.
            Enabled = enabled;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The set command declares a one-byte payload, which WriteByte supplies as 0 or 1 from
            // Enabled.
            var requestMemoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(
                EnapiExtentionTable1Command.ENAPI_SET_AUTOMATIC_METER_LIST_CLEAR, 1
                ));

            requestMemoryStream.WriteByte(Convert.ToByte(Enabled));

            return requestMemoryStream.ToArray();
        }
    }

    /// <summary>
    /// Returns the Enapi device's automatic meter installation mode.
    /// </summary>
    internal class GetEnapiAutomaticMeterInstallation : AbstractEnapiQueryObject
    {
        /// <summary>
        /// The automatic meter installation mode.
        /// </summary>
        public bool Enabled { get; protected set; }

        /// <summary>
        /// Like the list clearance read, but this command comes from the base command table rather
        /// than extension table 1.
        /// </summary>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            return GenerateRequestMemoryStream(EnapiCommand.Create(
                EnapiBaseCommand.ENAPI_AUTOMATIC_METER_INSTALLATION
                )).ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            // Same single flag byte as the list clearance reply; any nonzero value is read as
            // enabled.
            var headerResponseDataLength = ValidateResponseData(
                dataBytes, dataBytesOffset, EnapiCommand.Create(
                    EnapiBaseCommand.ENAPI_AUTOMATIC_METER_INSTALLATION, 0
                    ), out uint headerIndexOfPayload, 1
                );

            Enabled = Convert.ToBoolean(dataBytes[headerIndexOfPayload]);

            return headerResponseDataLength;
        }
    }

    /// <summary>
    /// Sets the Enapi device's automatic meter installation mode.
    /// <para>Throws an exception if the command fails.</para>
    /// </summary>
    internal class SetEnapiAutomaticMeterInstallation : GetEnapiAutomaticMeterInstallation
    {
        /// <summary>
        /// Returns a new <see cref="SetEnapiAutomaticMeterInstallation"/> object.
        /// </summary>
        /// <param name="enabled">The automatic meter installation mode.</param>
        internal SetEnapiAutomaticMeterInstallation(bool enabled)
        {
            // As with the list clearance setter, the inherited ProcessResponse replaces this value
            // with the one in the device's reply.
            Enabled = enabled;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var requestMemoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(
                EnapiBaseCommand.ENAPI_SET_AUTOMATIC_METER_INSTALLATION, 1
                ));

            requestMemoryStream.WriteByte(Convert.ToByte(Enabled));

            return requestMemoryStream.ToArray();
        }
    }

    /// <summary>
    /// Get certificate's file header for specified certificate type.
    /// </summary>
    internal class GetEnapiCertificateFileHeader : AbstractEnapiQueryObject
    {
        /// <summary>
        /// The Enapi certificate type.
        /// </summary>
        public EnapiCertificateType CertificateType { get; protected set; }
        /// <summary>
        /// The Enapi certificate's file header.
        /// </summary>
        public EnapiCertificateFileHeader CertificateFileHeader { get; protected set; }

        /// <summary>
        /// Returns a new <see cref="GetEnapiCertificateFileHeader"/> object.
        /// </summary>
        /// <param name="certificateType">The Enapi certificate type to get certificate's file header from.</param>
        internal GetEnapiCertificateFileHeader(EnapiCertificateType certificateType)
        {
            // The type names the file whose header GenerateRequest asks for; CertificateFileHeader
            // stays unset until a reply is parsed.
            CertificateType = certificateType;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The request payload is a single byte, the certificate type.
            var requestMemoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(
                    EnapiExtentionTable3Command.ENAPI_CA_FILE_HEADER, 1
                    )
                );

            requestMemoryStream.WriteByte((byte)CertificateType);

            return requestMemoryStream.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            // The nine payload bytes are type (1), timestamp (4), size (2) and CRC (2), read below
            // at offsets 0, 1, 5 and 7.
            var headerResponseDataLength = ValidateResponseData(
                dataBytes, dataBytesOffset, EnapiCommand.Create(
                        EnapiExtentionTable3Command.ENAPI_CA_FILE_HEADER
                    ), out uint headerIndexOfPayload, 9
                );

            var certificateType = dataBytes[headerIndexOfPayload];

            // A type byte outside EnapiCertificateType throws before any other field is decoded.
            if (!EnumHelper.IsValidMember<EnapiCertificateType>(certificateType))
            {
                throw new Exceptions.EnapiCertificateTypeNotSupportedException(RequestedCommand, certificateType);
            }

            // The header is rebuilt from the reply, so for a set object the header that was sent
            // is replaced by what the device returns.
            CertificateFileHeader = new EnapiCertificateFileHeader
            {
                Type = (EnapiCertificateType)certificateType,
                Timestamp = ByteHelper.BytesToUnsignedInt(dataBytes, headerIndexOfPayload + 1, true),
                Size = ByteHelper.BytesToUnsignedShort(dataBytes, headerIndexOfPayload + 5, true),
                Crc = ByteHelper.BytesToUnsignedShort(dataBytes, headerIndexOfPayload + 7, true)
            };

            return headerResponseDataLength;
        }
    }

    /// <summary>
    /// Set certificate's file header.
    /// </summary>
    internal class SetEnapiCertificateFileHeader : GetEnapiCertificateFileHeader
    {
        /// <summary>
        /// Returns a new <see cref="SetEnapiCertificateFileHeader"/> object.
        /// </summary>
        /// <param name="certificateFileHeader">Certificate's file header to set.</param>
        internal SetEnapiCertificateFileHeader(EnapiCertificateFileHeader certificateFileHeader) : base(certificateFileHeader.Type)
        {
            // The base constructor takes CertificateType from the header itself, so the type byte
            // written first always matches the header's Type.
            CertificateFileHeader = certificateFileHeader;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The nine declared bytes match the 1 + 4 + 2 + 2 written below, in the same order
            // ProcessResponse reads them back.
            var requestMemoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(
                    EnapiExtentionTable3Command.ENAPI_SET_CA_FILE_HEADER, 9
                    )
                );

            requestMemoryStream.WriteByte((byte)CertificateType);

            var timestamp = ByteHelper.UnsignedIntToBytes(CertificateFileHeader.Timestamp, true);
            requestMemoryStream.Write(timestamp, 0, timestamp.Length);

            var certificateSize = ByteHelper.UnsignedShortToBytes(CertificateFileHeader.Size, true);
            requestMemoryStream.Write(certificateSize, 0, certificateSize.Length);

            var certificateCrc = ByteHelper.UnsignedShortToBytes(CertificateFileHeader.Crc, true);
            requestMemoryStream.Write(certificateCrc, 0, certificateCrc.Length);

            return requestMemoryStream.ToArray();
        }
    }

    /// <summary>
    /// Get certificates timestamps.
    /// </summary>
    internal class GetEnapiCertificateTimestamps : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Root Certificate's applied timestamp.
        /// </summary>
        public uint RootCertificateAppliedTimestamp { get; protected set; }
        /// <summary>
        /// Root Certificate's file header timestamp.
        /// </summary>
        public uint RootCertificateFileHeaderTimestamp { get; protected set; }
        /// <summary>
        /// Client Certificate's applied timestamp.
        /// </summary>
        public uint ClientCertificateAppliedTimestamp { get; protected set; }
        /// <summary>
        /// Client Certificate's file header timestamp.
        /// </summary>
        public uint ClientCertificateFileHeaderTimestamp { get; protected set; }
        /// <summary>
        /// Client Key Certificate's applied timestamp.
        /// </summary>
        public uint ClientKeyCertificateAppliedTimestamp { get; protected set; }
        /// <summary>
        /// Client Key Certificate's file header timestamp.
        /// </summary>
        public uint ClientKeyCertificateFileHeaderTimestamp { get; protected set; }

        /// <summary>
        /// The timestamp read carries no payload.
        /// </summary>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var requestMemoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(
                    EnapiExtentionTable3Command.ENAPI_CA_FILE_TIMESTAMPS
                )
            );

            return requestMemoryStream.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            // The 24 bytes are six 4-byte timestamps: an applied value and a file header value for
            // each of the root, client and client key certificates. They sit at offsets 0 to 20 in
            // steps of 4.
            var headerResponseDataLength = ValidateResponseData(
                    dataBytes, dataBytesOffset,
                    EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_CA_FILE_TIMESTAMPS), out uint headerIndexOfPayload, 24
                );

            RootCertificateAppliedTimestamp = ByteHelper.BytesToUnsignedInt(dataBytes, headerIndexOfPayload, true);
            RootCertificateFileHeaderTimestamp = ByteHelper.BytesToUnsignedInt(dataBytes, headerIndexOfPayload + 4, true);
            ClientCertificateAppliedTimestamp = ByteHelper.BytesToUnsignedInt(dataBytes, headerIndexOfPayload + 8, true);
            ClientCertificateFileHeaderTimestamp = ByteHelper.BytesToUnsignedInt(dataBytes, headerIndexOfPayload + 12, true);
            ClientKeyCertificateAppliedTimestamp = ByteHelper.BytesToUnsignedInt(dataBytes, headerIndexOfPayload + 16, true);
            ClientKeyCertificateFileHeaderTimestamp = ByteHelper.BytesToUnsignedInt(dataBytes, headerIndexOfPayload + 20, true);

            return headerResponseDataLength;
        }
    }

    /// <summary>
    /// Send certificate data.
    /// </summary>
    internal class SendEnapiCertificateData : AbstractEnapiQueryObject
    {
        /// <summary>
        /// The Enapi certificate type.
        /// </summary>
        public EnapiCertificateType Type { get; protected set; }
        /// <summary>
        /// The Enapi certificate raw bytes data.
        /// </summary>
        public byte[] Data { get; protected set; }
        /// <summary>
        /// The number of bytes sent.
        /// </summary>
        public ushort NbrOfBytesSent { get; protected set; }
        /// <summary>
        /// The start offset when data is sent.
        /// </summary>
        public ushort Offset { get; protected set; }
        /// <summary>
        /// If the certificate have been completly sent.
        /// </summary>
        public bool Completed { get; protected set; }

        /// <summary>
        /// Upper bound on the certificate bytes carried by one request; a larger file needs several
        /// requests with increasing offsets.
        /// </summary>
        private readonly uint MAX_DATA_LENGTH = 160;
        /// <summary>
        /// The certificate data sending status.
        /// </summary>
        private enum Status : byte
        {
            /// <summary>
            /// Values follow declaration order, so reply byte 0 means Ok, 1 Completed and 2 Failed;
            /// any other byte is rejected in ProcessResponse.
            /// </summary>
            Ok,
            Completed,
            Failed
        }

        /// <summary>
        /// Returns a new <see cref="SendEnapiCertificateData"/> object.
        /// </summary>
        /// <param name="type">The Enapi certificate type.</param>
        /// <param name="data">The Enapi certificate raw bytes data to send.</param>
        /// <param name="offset">The start offset position.</param>
        internal SendEnapiCertificateData(EnapiCertificateType type, byte[] data, ushort offset = 0)
        {
            Type = type;
            Data = data;
            // Offset is the position in Data where this request's chunk starts; the default 0
            // sends the first chunk.
            Offset = offset;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var payload = new MemoryStream();

            // The payload is the type byte, a 2-byte start offset, then the chunk, so its length
            // is 3 plus NbrOfBytesSent.
            payload.WriteByte((byte)Type);

            var certificateOffset = ByteHelper.UnsignedShortToBytes(Offset, true);
            payload.Write(certificateOffset, 0, certificateOffset.Length);

            int dataLeftLength = Data.Length - Offset;

            // The chunk is the smaller of 160 and the bytes left after Offset. For 400 bytes of
            // data, offset 0 sends 160 bytes, while offset 320 sends 80 bytes in an 83-byte
            // payload. An offset equal to Data.Length sends no data. A larger offset gives a
            // negative count, which Convert.ToUInt16 rejects with an OverflowException.
            NbrOfBytesSent = Convert.ToUInt16(Math.Min(MAX_DATA_LENGTH, dataLeftLength));

            payload.Write(Data, Offset, Convert.ToInt32(NbrOfBytesSent));

            var payloadBytes = payload.ToArray();
            int payloadBytesLength = payloadBytes.Length;

            // The header length is taken from the assembled payload because the chunk size differs
            // from request to request.
            var requestMemoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(
                    EnapiExtentionTable3Command.ENAPI_SEND_CA_FILE_BODY, Convert.ToUInt32(payloadBytesLength)
                )
            );

            requestMemoryStream.Write(payloadBytes, 0, payloadBytesLength);

            return requestMemoryStream.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            // The reply comes under a separate response command and carries 3 bytes: the status
            // and the 2-byte offset the device handled.
            var headerResponseDataLength = ValidateResponseData(
                    dataBytes, dataBytesOffset,
                    EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_CA_FILE_BODY_RESP), out uint headerIndexOfPayload, 3
                );

            var certificateDataSendingStatus = dataBytes[headerIndexOfPayload];

            if (!EnumHelper.IsValidMember<Status>(certificateDataSendingStatus))
            {
                throw new Exceptions.EnapiResponseByteNotSupportedException(RequestedCommand, certificateDataSendingStatus);
            }

            var dataSendingStatus = (Status)certificateDataSendingStatus;

            // Failed throws with the chunk size and offset in the message; Ok and Completed
            // continue to the offset check.
            if (dataSendingStatus == Status.Failed)
            {
                throw new Exceptions.EnapiOperationFailedException(RequestedCommand, $"Status {dataSendingStatus} when sending {NbrOfBytesSent} bytes @offset: {Offset}");
            }

            // The echoed offset must equal the one sent, which ties the reply to this chunk.
            var sentOffsetRespond = ByteHelper.BytesToUnsignedShort(dataBytes, headerIndexOfPayload + 1, true);

            if (sentOffsetRespond != Offset)
            {
                throw new Exceptions.EnapiOperationFailedException(RequestedCommand, $"Received offset differ from request");
            }

            // Offset keeps the value already sent, so the next chunk begins at Offset plus
            // NbrOfBytesSent.
            Offset = sentOffsetRespond;
            // Only status Completed sets this to true; Ok leaves it false.
            Completed = dataSendingStatus == Status.Completed;

            return headerResponseDataLength;
        }
    }

    /// <summary>
    /// Set to apply certificates message.
    /// </summary>
    internal class ApplyEnapiCertificates : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Root Certificate's applied timestamp.
        /// </summary>
        public uint RootCertificateAppliedTimestamp { get; protected set; }
        /// <summary>
        /// Client Certificate's applied timestamp.
        /// </summary>
        public uint ClientCertificateAppliedTimestamp { get; protected set; }
        /// <summary>
        /// Client Key Certificate's applied timestamp.
        /// </summary>
        public uint ClientKeyCertificateAppliedTimestamp { get; protected set; }

        /// <summary>
        /// Returns a new <see cref="ApplyEnapiCertificates"/> object.
        /// </summary>
        /// <param name="rootCertificateAppliedTimestamp">Root Certificate's applied timestamp.</param>
        /// <param name="clientCertificateAppliedTimestamp">Client Certificate's applied timestamp.</param>
        /// <param name="clientKeyCertificateAppliedTimestamp">Client Key Certificate's applied timestamp.</param>
        internal ApplyEnapiCertificates(uint rootCertificateAppliedTimestamp = 0, uint clientCertificateAppliedTimestamp = 0, uint clientKeyCertificateAppliedTimestamp = 0)
        {
            // All three timestamps default to 0 when not given.
            RootCertificateAppliedTimestamp = rootCertificateAppliedTimestamp;
            ClientCertificateAppliedTimestamp = clientCertificateAppliedTimestamp;
            ClientKeyCertificateAppliedTimestamp = clientKeyCertificateAppliedTimestamp;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The 12 declared payload bytes are the three 4-byte timestamps written below, in
            // root, client, client key order.
            var requestMemoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(
                EnapiExtentionTable3Command.ENAPI_APPLY_CA_FILES, 12));

            var rootCertTimestamp = ByteHelper.UnsignedIntToBytes(RootCertificateAppliedTimestamp, true);
            requestMemoryStream.Write(rootCertTimestamp, 0, rootCertTimestamp.Length);

            var clientCertTimestamp = ByteHelper.UnsignedIntToBytes(ClientCertificateAppliedTimestamp, true);
            requestMemoryStream.Write(clientCertTimestamp, 0, clientCertTimestamp.Length);

            var clientKeyCertTimestamp = ByteHelper.UnsignedIntToBytes(ClientKeyCertificateAppliedTimestamp, true);
            requestMemoryStream.Write(clientKeyCertTimestamp, 0, clientKeyCertTimestamp.Length);

            return requestMemoryStream.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            // The 13-byte reply is a result byte followed by the three timestamps, in the same
            // order as the request.
            var headerResponseDataLength = ValidateResponseData(
                    dataBytes, dataBytesOffset,
                    EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_APPLY_CA_FILES_RESP), out uint headerIndexOfPayload, 13
                );

            // A result byte other than 1 throws before any timestamp is compared.
            if (dataBytes[headerIndexOfPayload] != 1)
            {
                throw new Exception(Resources.Enapi.FailedApplyingOneOrMoreCertificateFiles);
            }

            var rootCertResp = ByteHelper.BytesToUnsignedInt(dataBytes, headerIndexOfPayload + 1, true);
            var clientCertResp = ByteHelper.BytesToUnsignedInt(dataBytes, headerIndexOfPayload + 5, true);
            var clientKeyCertResp = ByteHelper.BytesToUnsignedInt(dataBytes, headerIndexOfPayload + 9, true);

            // Each echoed timestamp must equal the requested one. The first mismatch throws,
            // naming that certificate through its enum description, and later timestamps are not
            // checked.
            if (rootCertResp != RootCertificateAppliedTimestamp)
            {
                throw new Exception(string.Format(Resources.Enapi.FailedToApplyCertificate, EnumHelper.GetDescriptionFromEnumValue(EnapiCertificateType.Root)));
            }

            if (clientCertResp != ClientCertificateAppliedTimestamp)
            {
                throw new Exception(string.Format(Resources.Enapi.FailedToApplyCertificate, EnumHelper.GetDescriptionFromEnumValue(EnapiCertificateType.Client)));
            }

            if (clientKeyCertResp != ClientKeyCertificateAppliedTimestamp)
            {
                throw new Exception(string.Format(Resources.Enapi.FailedToApplyCertificate, EnumHelper.GetDescriptionFromEnumValue(EnapiCertificateType.ClientKey)));
            }

            // These values already equal the echoes, since any mismatch threw above.
            RootCertificateAppliedTimestamp = rootCertResp;
            ClientCertificateAppliedTimestamp = clientCertResp;
            ClientKeyCertificateAppliedTimestamp = clientKeyCertResp;

            return headerResponseDataLength;
        }
    }
}
