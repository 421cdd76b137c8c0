/*
 * Builds ENAPI request frames and parses their responses for modem settings, mesh-network node
 * settings and per-index pulse counters. Each Get class makes a request through
 * GenerateRequestMemoryStream and EnapiCommand.Create, and reads the reply through
 * ValidateResponseData, which supplies dataOffset, the first payload byte. Each Set subclass keeps
 * its parent's ProcessResponse and property. It stores the constructor argument in that property
 * and overrides GenerateRequest to append the value after the header, declaring the same payload
 * length. The pulse classes derive from AbstractEnapiQueryIndexedObject: every request starts with
 * the Index byte, and each reply's first payload byte is skipped before the value is decoded.
 */
using System;
using System.IO;
using System.Text;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using Velsavo.Mbus;
using Velsavo.Mbus.Models;

namespace Velsavo.Enapi.QueryObjects
{
    #region Modem config uptime
    /// <summary>
    /// Get modem config uptime.
    /// </summary>
    internal class GetEnapiModemConfigUptime : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Modem config uptime.
        /// </summary>
        public ushort ConfigUptime { get; protected set; }
        
        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A get request carries no payload, so the declared length is 0 and the header stream
            // is returned unchanged.
            return this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_GET_MODEM_CONFIG_UPTIME, 0)).ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            // The reply is validated against the get command and yields dataOffset. The trailing 2
            // equals the size of the single ushort decoded below.
            uint numberOfBytes = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_GET_MODEM_CONFIG_UPTIME), out dataOffset, 2);

            // The ushort is decoded with the flag true. SetEnapiModemConfigUptime encodes with the
            // same flag, so a value that is written and then read back comes out identical.
            this.ConfigUptime = ByteHelper.BytesToUnsignedShort(dataBytes, dataOffset, true);

            // Passes on the byte count reported by ValidateResponseData unchanged; nothing in this
            // parser adds to it.
            return numberOfBytes;
        }
        #endregion
    }

    /// <summary>
    /// Set modem config uptime.
    /// </summary>
    internal class SetEnapiModemConfigUptime : GetEnapiModemConfigUptime
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="configUptime">Modem config uptime.</param>
        internal SetEnapiModemConfigUptime(ushort configUptime)
        {
            // The value is stored in the inherited property, which GenerateRequest sends. If the
            // inherited ProcessResponse later runs on a reply, it overwrites this property with
            // the decoded device value.
            this.ConfigUptime = configUptime;
        }
        #endregion

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The declared payload length of 2 must equal the bytes appended next, one encoded
            // ushort. If these disagree, the header does not describe the body.
            MemoryStream memoryStream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_MODEM_CONFIG_UPTIME, 2));

            // Exactly the 2 bytes of the encoded ushort follow the header.
            memoryStream.Write(ByteHelper.UnsignedShortToBytes(this.ConfigUptime, true), 0, 2);

            return memoryStream.ToArray();
        }
        #endregion
    }
    #endregion

    #region Modem settings
    /// <summary>
    /// Get modem settings.
    /// </summary>
    internal class GetEnapiModemSettings : AbstractEnapiQueryObject
    {
        /// <summary>
        /// True if GPRS has been enabled.
        /// </summary>
        public bool GprsEnabled { get; protected set; }

        /// <summary>
        /// True if GPRS is active.
        /// </summary>
        public bool? GprsActive { get; protected set; }

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A zero-length get request; the reply may carry one or two payload bytes, handled in
            // ProcessResponse.
            return this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_MODEM_SETTINGS, 0)).ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            uint payloadLength;
            // This uses the ValidateResponseData overload that also outputs payloadLength, because
            // the second byte is optional. The trailing 1 matches the one byte that is always
            // read.
            uint numberOfBytesReceived = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_MODEM_SETTINGS), out dataOffset, out payloadLength, 1);

            // Convert.ToBoolean on a byte gives true for any nonzero value, for example 0x01 or
            // 0xFF, and false only for 0.
            this.GprsEnabled = Convert.ToBoolean(dataBytes[dataOffset]);
            // Resetting to null before the optional read means a reused object never keeps a
            // GprsActive value decoded from an earlier reply.
            this.GprsActive = null;

            // The second byte is read only when both conditions hold. For example, Svn 129 with a
            // 2-byte payload sets GprsActive, while Svn 128 with 2 bytes, or Svn 130 with 1 byte,
            // leaves it null.
            if (version.Svn >= 129 && payloadLength > 1)
            {
                // Uses the same nonzero-is-true rule as GprsEnabled, on the byte right after it.
                this.GprsActive = Convert.ToBoolean(dataBytes[dataOffset + 1]);
            }

            return numberOfBytesReceived;
        }
        #endregion
    }

    /// <summary>
    /// Set modem settings.
    /// </summary>
    internal class SetEnapiModemSettings : GetEnapiModemSettings
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="gprsEnabled">True if GPRS is enabled.</param>
        internal SetEnapiModemSettings(bool gprsEnabled)
        {
            // Only GprsEnabled is sent. GprsActive keeps its default null until a reply is
            // processed by the inherited parser.
            this.GprsEnabled = gprsEnabled;
        }
        #endregion

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // One payload byte is declared, matching the single flag byte written below.
            MemoryStream memoryStream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_MODEM_SETTINGS, 1));

            // Convert.ToByte maps true to 1 and false to 0, which the parser reads back through
            // its nonzero-is-true rule.
            memoryStream.WriteByte(Convert.ToByte(this.GprsEnabled));

            return memoryStream.ToArray();
        }
        #endregion
    }
    #endregion

    #region Modem transport type
    /// <summary>
    /// Get modem transport type.
    /// </summary>
    internal class GetEnapiModemTransportType : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Modem transport type.
        /// </summary>
        public EnapiModemTransportType ModemTransportType { get; set; }

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // This command is taken from EnapiExtentionTable3Command rather than EnapiBaseCommand.
            return this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_MODEM_TRANSPORT_TYPE, 0)).ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            // The trailing 1 matches the single transport-type byte read below.
            uint numberOfBytes = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_MODEM_TRANSPORT_TYPE), out dataOffset, 1);

            byte transportType = dataBytes[dataOffset];

            // A byte that is not a defined member of EnapiModemTransportType raises a plain
            // Exception naming the value, and ModemTransportType keeps whatever it held before.
            if (!EnumHelper.IsValidMember<EnapiModemTransportType>(transportType))
            {
                throw new Exception($"Invalid transport type value {transportType}!");
            }

            // The cast comes after the membership check, so only defined enum members are stored
            // here.
            this.ModemTransportType = (EnapiModemTransportType)transportType;

            return numberOfBytes;
        }
        #endregion
    }

    /// <summary>
    /// Set EnapiModem transport type.
    /// </summary>
    internal class SetEnapiModemTransportType : GetEnapiModemTransportType
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="transportType">Modem transport type.</param>
        internal SetEnapiModemTransportType(EnapiModemTransportType transportType)
        {
            // The enum is stored as given; GenerateRequest sends it as one byte.
            this.ModemTransportType = transportType;
        }
        #endregion

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // One payload byte is declared, matching the single enum byte written below.
            MemoryStream memoryStream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SET_MODEM_TRANSPORT_TYPE, 1));

            // The enum is cast to a byte; the get parser accepts it back only if that byte is a
            // defined member.
            memoryStream.WriteByte((byte)this.ModemTransportType);

            return memoryStream.ToArray();
        }
        #endregion
    }
    #endregion

    #region Modem upload time
    /// <summary>
    /// Get modem upload time.
    /// </summary>
    internal class GetEnapiModemUploadTime : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Modem upload time.
        /// </summary>
        public EnapiModemUploadTime ModemUploadTime { get; protected set; }

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A zero-length get request; the reply's size varies, so the parser below takes its
            // length from validation.
            return this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_MODEM_UPLOAD_TIME, 0)).ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            uint payloadLength;
            // No fixed size is passed here. The payload length is output instead and handed to the
            // model.
            uint numberOfBytesReceived = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_MODEM_UPLOAD_TIME), out dataOffset, out payloadLength);

            // Decoding is delegated to EnapiModemUploadTime. It receives both version and
            // payloadLength, so how many bytes it reads is decided there rather than here.
            this.ModemUploadTime = EnapiModemUploadTime.CreateFromBytes(version, dataBytes, dataOffset, payloadLength);

            return numberOfBytesReceived;
        }
        #endregion
    }

    /// <summary>
    /// Set modem upload time.
    /// </summary>
    internal class SetEnapiModemUploadTime : GetEnapiModemUploadTime
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="modemUploadTime">Modem upload time.</param>
        internal SetEnapiModemUploadTime(EnapiModemUploadTime modemUploadTime)
        {
            // The model object is kept as given. GenerateRequest calls ToBytes on it, so it has to
            // be set before a request is built.
            this.ModemUploadTime = modemUploadTime;
        }
        #endregion

        #region Override methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The value is serialized first, because its length must be known before the header is
            // written.
            byte[] dataBytes = this.ModemUploadTime.ToBytes(version);
            int dataBytesLength = dataBytes.Length;
            // The declared length is taken from the serialized bytes. For example, a 6-byte
            // serialization produces a header declaring 6, followed by those 6 bytes.
            MemoryStream memoryStream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_MODEM_UPLOAD_TIME, Convert.ToUInt32(dataBytesLength)));

            // The whole serialized buffer is appended, matching the length declared in the header.
            memoryStream.Write(dataBytes, 0, dataBytesLength);

            return memoryStream.ToArray();
        }
        #endregion
    }
    #endregion

    #region Random modem upload time
    /// <summary>
    /// Get random modem upload time.
    /// </summary>
    internal class GetEnapiRandomModemUploadTime : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Random modem upload time.
        /// </summary>
        public ushort RandomModemUploadTime { get; protected set; }

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A zero-length get request for the random upload value.
            return this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_RANDOM_UPLOAD_VALUE, 0)).ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            // The trailing 2 matches the one ushort decoded below.
            uint numberOfBytes = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_RANDOM_UPLOAD_VALUE), out dataOffset, 2);

            // The value is decoded with the flag true, the same flag the set class uses when
            // encoding.
            this.RandomModemUploadTime = ByteHelper.BytesToUnsignedShort(dataBytes, dataOffset, true);

            return numberOfBytes;
        }
        #endregion
    }

    /// <summary>
    /// Set random modem upload time.
    /// </summary>
    internal class SetEnapiRandomModemUploadTime : GetEnapiRandomModemUploadTime
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="randomModemUploadTime">Random modem upload time.</param>
        internal SetEnapiRandomModemUploadTime(ushort randomModemUploadTime)
        {
            // The value is kept in the inherited property; a later reply processed by this object
            // overwrites it.
            this.RandomModemUploadTime = randomModemUploadTime;
        }
        #endregion

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A payload of 2 is declared for the single ushort appended next.
            MemoryStream memoryStream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_RANDOM_UPLOAD_VALUE, 2));

            // Writes the 2 encoded bytes; the get parser reads them back with the same flag.
            memoryStream.Write(ByteHelper.UnsignedShortToBytes(this.RandomModemUploadTime, true), 0, 2);

            return memoryStream.ToArray();
        }
        #endregion
    }
    #endregion

    #region Modem version
    /// <summary>
    /// Get modem version.
    /// </summary>
    internal class GetEnapiModemVersion : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Enapi version.
        /// </summary>
        public string Version { get; protected set; }

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A zero-length get request; the version text arrives as a variable-length payload.
            return this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_GET_MODEM_VERSION, 0)).ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            uint payloadLength;
            // This uses the overload that outputs payloadLength, because the string's size is not
            // fixed.
            uint numberOfBytesReceived = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_GET_MODEM_VERSION), out dataOffset, out payloadLength);
            // Exactly payloadLength bytes starting at dataOffset are decoded as UTF-8.
            // Convert.ToInt32 throws OverflowException if either uint exceeds int.MaxValue.
            string modemVersion = Encoding.UTF8.GetString(dataBytes, Convert.ToInt32(dataOffset), Convert.ToInt32(payloadLength));

            // Trim removes leading and trailing whitespace, so a payload such as " 1.2 " is stored
            // as "1.2".
            this.Version = modemVersion.Trim();

            return numberOfBytesReceived;
        }
        #endregion
    }
    #endregion

    #region Monthly reading
    /// <summary>
    /// Get monthly reading.
    /// </summary>
    internal class GetEnapiMonthlyReading : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Start day of the month.
        /// </summary>
        public byte StartDayOfMonth { get; protected set; }

        /// <summary>
        /// Start time.
        /// </summary>
        public ushort StartTime { get; protected set; }

        /// <summary>
        /// Listen time
        /// </summary>
        public ushort ListenTime { get; protected set; }

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A zero-length get request; the reply packs three fields into a fixed 5-byte payload.
            return this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_ONCE_START_TIME, 0)).ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            // The trailing 5 is one day byte plus two 2-byte ushorts.
            uint numberOfBytesReceived = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_ONCE_START_TIME), out dataOffset, 5);
            // Payload byte 0 is the start day. It is stored as read, so any value from 0 to 255 is
            // kept.
            this.StartDayOfMonth = dataBytes[dataOffset];
            // Payload bytes 1 and 2 hold StartTime.
            this.StartTime = ByteHelper.BytesToUnsignedShort(dataBytes, dataOffset + 1, true);
            // Payload bytes 3 and 4 hold ListenTime, completing the 5 bytes.
            this.ListenTime = ByteHelper.BytesToUnsignedShort(dataBytes, dataOffset + 3, true);

            return numberOfBytesReceived;
        }
        #endregion
    }

    /// <summary>
    /// Set monthly reading.
    /// </summary>
    internal class SetEnapiMonthlyReading : GetEnapiMonthlyReading
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="startDayOfMonth">Start day of month.</param>
        /// <param name="startTime">Start time.</param>
        /// <param name="listenTime">Listen time.</param>
        public SetEnapiMonthlyReading(byte startDayOfMonth, ushort startTime, ushort listenTime)
        {
            // The constructor does not range-check its arguments; each one is sent as given by
            // GenerateRequest.
            this.StartDayOfMonth = startDayOfMonth;
            this.StartTime = startTime;
            this.ListenTime = listenTime;
        }
        #endregion

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // Declares 5 payload bytes: the day byte plus two ushorts, the same layout the
            // inherited parser reads.
            MemoryStream memoryStream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_ONCE_START_TIME, 5));

            // The write order (day, start time, listen time) must match the parser's offsets 0, 1
            // and 3, or a read-back would swap the fields.
            memoryStream.WriteByte(this.StartDayOfMonth);
            memoryStream.Write(ByteHelper.UnsignedShortToBytes(this.StartTime, true), 0, 2);
            memoryStream.Write(ByteHelper.UnsignedShortToBytes(this.ListenTime, true), 0, 2);

            return memoryStream.ToArray();
        }
        #endregion
    }
    #endregion

    #region Network interface policy
    /// <summary>
    /// Get network interface policy.
    /// </summary>
    internal class GetEnapiNetworkInterfacePolicy : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Network interface policy.
        /// </summary>
        public EnapiNetworkInterfacePolicy NetworkInterfacePolicy { get; set; }

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // This command comes from EnapiExtentionTable3Command and is sent as a zero-length
            // request.
            return this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_NETIF_POLICY, 0)).ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            // The trailing 1 matches the single policy byte.
            uint numberOfBytes = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_NETIF_POLICY), out dataOffset, 1);

            byte policy = dataBytes[dataOffset];

            // An undefined policy byte raises a plain Exception with the value, and the property
            // is left unchanged.
            if (!EnumHelper.IsValidMember<EnapiNetworkInterfacePolicy>(policy))
            {
                throw new Exception($"Invalid network interface policy value {policy}!");
            }

            // The byte is cast only after it is confirmed to be a defined member.
            this.NetworkInterfacePolicy = (EnapiNetworkInterfacePolicy)policy;

            return numberOfBytes;
        }
        #endregion
    }

    /// <summary>
    /// Set network interface policy.
    /// </summary>
    internal class SetEnapiNetworkInterfacePolicy : GetEnapiNetworkInterfacePolicy
    {
        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="networkInterfacePolicy">Network interface policy.</param>
        internal SetEnapiNetworkInterfacePolicy(EnapiNetworkInterfacePolicy networkInterfacePolicy)
        {
            // The policy is stored in the inherited property and sent by GenerateRequest.
            this.NetworkInterfacePolicy = networkInterfacePolicy;
        }
        #endregion

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // One payload byte is declared for the enum written next.
            MemoryStream memoryStream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SET_NETIF_POLICY, 1));

            // The enum is sent as its byte value, which the get parser validates on read-back.
            memoryStream.WriteByte((byte)this.NetworkInterfacePolicy);

            return memoryStream.ToArray();
        }
        #endregion
    }
    #endregion

    #region Network interface type
    /// <summary>
    /// Get network interface type.
    /// </summary>
    internal class GetEnapiNetworkInterfaceType : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Network interface type.
        /// </summary>
        public EnapiNetworkInterfaceType NetworkInterfaceType { get; set; }

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A zero-length get request from EnapiExtentionTable3Command. There is no set class
            // for this value.
            return this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_NETIF_TYPE, 0)).ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            // The trailing 1 matches the single interface-type byte.
            uint numberOfBytes = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_NETIF_TYPE), out dataOffset, 1);

            byte interfaceType = dataBytes[dataOffset];

            // Bytes that are not members of EnapiNetworkInterfaceType raise a plain Exception, and
            // the property is left unchanged.
            if (!EnumHelper.IsValidMember<EnapiNetworkInterfaceType>(interfaceType))
            {
                throw new Exception($"Invalid network interface value {interfaceType}!");
            }

            // Only bytes that passed the membership check reach this cast.
            this.NetworkInterfaceType = (EnapiNetworkInterfaceType)interfaceType;

            return numberOfBytes;
        }
        #endregion
    }
    #endregion

    #region Used network interface type
    /// <summary>
    /// Get used network interface type.
    /// </summary>
    internal class GetEnapiUsedNetworkInterfaceType : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Used network interface type.
        /// </summary>
        public EnapiUsedNetworkInterfaceType UsedNetworkInterfaceType { get; set; }

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A zero-length get request from EnapiExtentionTable3Command. This value is read-only
            // here.
            return this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_NETIF_USED, 0)).ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            // The trailing 1 matches the single byte read below.
            uint numberOfBytes = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_NETIF_USED), out dataOffset, 1);

            byte usedInterfaceType = dataBytes[dataOffset];

            // Rejects any byte outside EnapiUsedNetworkInterfaceType with a plain Exception naming
            // the value.
            if (!EnumHelper.IsValidMember<EnapiUsedNetworkInterfaceType>(usedInterfaceType))
            {
                throw new Exception($"Invalid used network interface value {usedInterfaceType}!");
            }

            // The cast follows the check, so only defined members are stored.
            this.UsedNetworkInterfaceType = (EnapiUsedNetworkInterfaceType)usedInterfaceType;

            return numberOfBytes;
        }
        #endregion
    }
    #endregion

    #region Network mask
    /// <summary>
    /// Get network mask.
    /// </summary>
    internal class GetEnapiNetworkMask : AbstractEnapiQueryObject
    {
        #region Properties
        /// <summary>
        /// IP mask.
        /// </summary>
        public string Mask { get; protected set; }
        #endregion

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A zero-length get request from EnapiExtentionTable2Command.
            return this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable2Command.ENAPI_GET_NW_MASK, 0)).ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            // The trailing 4 matches the four mask bytes converted below.
            uint numberOfBytes = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable2Command.ENAPI_GET_NW_MASK), out dataOffset, 4);

            // ByteHelper turns the 4 bytes at dataOffset into the string form stored in Mask.
            this.Mask = ByteHelper.BytesToIpAddress(dataBytes, dataOffset);

            return numberOfBytes;
        }
        #endregion
    }

    /// <summary>
    /// Set network mask.
    /// </summary>
    internal class SetEnapiNetworkMask : GetEnapiNetworkMask
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="mask">IP mask.</param>
        internal SetEnapiNetworkMask(string mask)
        {
            // The mask string is stored without being parsed; it is converted to bytes only when
            // GenerateRequest runs.
            this.Mask = mask;
        }
        #endregion

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // Declares exactly 4 payload bytes, the size the get parser reads.
            MemoryStream memoryStream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable2Command.ENAPI_SET_NW_MASK, 4));

            // Converts the stored string back to bytes with the counterpart of the helper used
            // when parsing.
            byte[] maskBytes = ByteHelper.IpAddressToBytes(this.Mask);

            // Only the first 4 bytes of the converted array are written, matching the declared
            // length.
            memoryStream.Write(maskBytes, 0, 4);

            return memoryStream.ToArray();
        }
        #endregion
    }
    #endregion

    #region Network status
    /// <summary>
    /// Get network status.
    /// </summary>
    internal class GetEnapiNetworkStatus : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Network status.
        /// </summary>
        public EnapiNetworkStatus Status { get; protected set; }

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A zero-length get request from EnapiExtentionTable2Command. There is no set class
            // for status.
            return this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable2Command.ENAPI_GET_NW_STATUS, 0)).ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            // The trailing 1 matches the single status byte.
            uint numberOfBytes = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable2Command.ENAPI_GET_NW_STATUS), out dataOffset, 1);

            // The whole byte is passed to the EnapiNetworkStatus constructor, so its meaning is
            // decided there rather than here.
            this.Status = new EnapiNetworkStatus(dataBytes[dataOffset]);

            return numberOfBytes;
        }
        #endregion
    }
    #endregion

    #region Next hop repeater
    /// <summary>
    /// Get next hop repeater.
    /// </summary>
    internal class GetEnapiNextHopRepeater : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Next hop repeater id.
        /// </summary>
        public string NextHopRepeaterId { get; protected set; }

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A zero-length get request; the reply carries a leading byte followed by a 4-byte
            // identification number.
            return this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_NEXT_HOP_REPEATER, 0)).ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            // 1 + 4 is the leading byte plus the 4 identification-number bytes.
            uint numberOfBytes = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_NEXT_HOP_REPEATER), out dataOffset, 1 + 4);

            // The byte at dataOffset is skipped. The id is read from the 4 bytes at dataOffset + 1
            // through MbusHelper.
            this.NextHopRepeaterId = MbusHelper.BytesToIdentificationNumber(dataBytes, dataOffset + 1, 4);

            return numberOfBytes;
        }
        #endregion
    }

    /// <summary>
    /// Set next hop repeater.
    /// </summary>
    internal class SetEnapiNextHopRepeater : GetEnapiNextHopRepeater
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="nextHopRepeaterId">Next hop repeater id.</param>
        internal SetEnapiNextHopRepeater(string nextHopRepeaterId)
        {
            // The id string is stored as given and converted to bytes only in GenerateRequest.
            this.NextHopRepeaterId = nextHopRepeaterId;
        }
        #endregion

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The declared 1 + 4 mirrors the reply layout: a leading byte and then the id bytes.
            MemoryStream memoryStream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_NEXT_HOP_REPEATER, 1 + 4));

            // The leading byte is always written as 0. It fills the position the parser skips.
            memoryStream.WriteByte(0);

            // MbusHelper converts the id string to bytes, using the counterpart of the reader used
            // in ProcessResponse.
            byte[] idBytes = MbusHelper.IdentificationNumberToBytes(this.NextHopRepeaterId);

            // The array is written at its full length after the leading byte.
            memoryStream.Write(idBytes, 0, idBytes.Length);

            return memoryStream.ToArray();
        }
        #endregion
    }
    #endregion

    #region Node type
    /// <summary>
    /// Get node type.
    /// </summary>
    internal class GetEnapiNodeType : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Node type.
        /// </summary>
        public MbusDeviceType NodeType { get; protected set; }

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A zero-length get request for the node type.
            return this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_NODE_TYPE, 0)).ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            // The trailing 1 matches the single type byte.
            uint numberOfBytes = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_NODE_TYPE), out dataOffset, 1);

            // Unlike the enum parsers above, this cast has no membership check, so any byte value
            // is stored, including ones with no named MbusDeviceType member.
            this.NodeType = (MbusDeviceType)dataBytes[dataOffset];

            return numberOfBytes;
        }
        #endregion
    }

    /// <summary>
    /// Set node type.
    /// </summary>
    internal class SetEnapiNodeType : GetEnapiNodeType
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">Node type.</param>
        internal SetEnapiNodeType(MbusDeviceType type)
        {
            // The type is stored as given and sent as one byte.
            this.NodeType = type;
        }
        #endregion

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // One payload byte is declared for the type written next.
            MemoryStream memoryStream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_NODE_TYPE, 1));

            // Sends the enum's byte value, which the get parser reads back with a plain cast.
            memoryStream.WriteByte((byte)this.NodeType);

            return memoryStream.ToArray();
        }
        #endregion
    }
    #endregion

    #region Only route long packets
    /// <summary>
    /// Get only route long packets.
    /// </summary>
    internal class GetEnapiOnlyRouteLongPackets : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Only route the longest packets.
        /// </summary>
        public bool OnlyRouteLongestPackets { get; protected set; }

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A zero-length get request for the routing flag.
            return this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_ONLY_ROUTE_LONGEST_PACKETS, 0)).ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            // The trailing 1 matches the single flag byte.
            uint numberOfBytes = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_ONLY_ROUTE_LONGEST_PACKETS), out dataOffset, 1);

            // Any nonzero byte reads as true; only 0 reads as false.
            this.OnlyRouteLongestPackets = Convert.ToBoolean(dataBytes[dataOffset]);

            return numberOfBytes;
        }
        #endregion
    }

    /// <summary>
    /// Set only route long packets.
    /// </summary>
    internal class SetEnapiOnlyRouteLongPackets : GetEnapiOnlyRouteLongPackets
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="onlyRouteLongestPackets">Only route the longest packets.</param>
        internal SetEnapiOnlyRouteLongPackets(bool onlyRouteLongestPackets)
        {
            // The flag is stored in the inherited property and sent as 1 or 0.
            this.OnlyRouteLongestPackets = onlyRouteLongestPackets;
        }
        #endregion

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // One payload byte is declared for the flag.
            MemoryStream memoryStream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_ONLY_ROUTE_LONGEST_PACKETS, 1));

            // Convert.ToByte writes true as 1 and false as 0.
            memoryStream.WriteByte(Convert.ToByte(this.OnlyRouteLongestPackets));

            return memoryStream.ToArray();
        }
        #endregion
    }
    #endregion

    #region Pulse
    /// <summary>
    /// Get index pulse.
    /// </summary>
    internal class GetEnapiPulse : AbstractEnapiQueryIndexedObject
    {
        #region Properties
        /// <summary>
        /// Pulse.
        /// </summary>
        public ulong Pulse { get; protected set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="index">Index.</param>
        internal GetEnapiPulse(byte index) : base(index)
        {
        }
        #endregion

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // Even this read request carries a payload: the 1 declared byte is the Index that
            // selects which pulse counter is queried.
            MemoryStream memoryStream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_PULSE, 1));

            // Index comes from AbstractEnapiQueryIndexedObject and was set by the constructor.
            memoryStream.WriteByte(this.Index);

            return memoryStream.ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            // The trailing 9 is the echoed index byte plus the 8 bytes of the ulong counter.
            uint numberOfBytes = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_PULSE), out dataOffset, 9);

            // The first payload byte is skipped and not compared with Index. The counter is
            // decoded from the 8 bytes at dataOffset + 1, with the flag true.
            this.Pulse = ByteHelper.BytesToUnsignedLong(dataBytes, dataOffset + 1, true);

            return numberOfBytes;
        }
        #endregion
    }

    /// <summary>
    /// Set Pulse of index.
    /// </summary>
    internal class SetEnapiPulse : GetEnapiPulse
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="pulse">Pulse.</param>
        internal SetEnapiPulse(byte index, ulong pulse) : base(index)
        {
            // The counter value is kept in the inherited Pulse property. A processed reply
            // overwrites it.
            this.Pulse = pulse;
        }
        #endregion

        #region Override methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // Declares 9 bytes: the index byte plus the 8-byte encoded counter.
            MemoryStream memoryStream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_PULSE, 9));

            // Index goes first, in the position the parser skips.
            memoryStream.WriteByte(this.Index);

            // The counter is encoded with the same flag the parser uses, so the value round-trips.
            byte[] pulseBytes = ByteHelper.UnsignedLongToBytes(this.Pulse, true);

            // The encoded array is written at its full length after the index byte.
            memoryStream.Write(pulseBytes, 0, pulseBytes.Length);

            return memoryStream.ToArray();
        }
        #endregion
    }
    #endregion

    #region Pulse factor
    /// <summary>
    /// Get index pulse factor.
    /// </summary>
    internal class GetEnapiPulseFactor : AbstractEnapiQueryIndexedObject
    {
        #region Properties
        /// <summary>
        /// Pulse factor.
        /// </summary>
        public EnapiPulseFactor PulseFactor { get; protected set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="index">Index.</param>
        internal GetEnapiPulseFactor(byte index) : base(index)
        {
        }
        #endregion

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A read request whose 1-byte payload is the Index being queried.
            MemoryStream memoryStream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_PULSE_FACTOR, 1));

            // The index byte is the whole request payload.
            memoryStream.WriteByte(this.Index);

            return memoryStream.ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            // The trailing 5 is the echoed index byte plus two 2-byte ushorts.
            uint numberOfBytes = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_PULSE_FACTOR), out dataOffset, 5);

            // Numerator is read from payload bytes 1 and 2, and Denominator from bytes 3 and 4.
            // Both are stored as read, including a Denominator of 0.
            this.PulseFactor = new EnapiPulseFactor
            {
                Numerator = ByteHelper.BytesToUnsignedShort(dataBytes, dataOffset + 1, true),
                Denominator = ByteHelper.BytesToUnsignedShort(dataBytes, dataOffset + 3, true)
            };

            return numberOfBytes;
        }
        #endregion
    }

    /// <summary>
    /// Set Pulse factor on index.
    /// </summary>
    internal class SetEnapiPulseFactor : GetEnapiPulseFactor
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="factor">Pulse factor.</param>
        internal SetEnapiPulseFactor(byte index, EnapiPulseFactor factor) : base(index)
        {
            // The factor is stored as given; GenerateRequest reads its Numerator and Denominator.
            this.PulseFactor = factor;
        }
        #endregion

        #region Overrridde methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // Declares 5 bytes: the index plus two encoded ushorts, the layout the parser reads.
            MemoryStream memoryStream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_PULSE_FACTOR, 5));

            // Index first, then numerator, then denominator. This order must match the parser's
            // offsets 1 and 3, or read-back would swap the two values.
            memoryStream.WriteByte(this.Index);
            memoryStream.Write(ByteHelper.UnsignedShortToBytes(this.PulseFactor.Numerator, true), 0, 2);
            memoryStream.Write(ByteHelper.UnsignedShortToBytes(this.PulseFactor.Denominator, true), 0, 2);

            return memoryStream.ToArray();
        }
        #endregion
    }
    #endregion

    #region Pulse length
    /// <summary>
    /// Get index pulse length.
    /// </summary>
    internal class GetEnapiPulseLength : AbstractEnapiQueryIndexedObject
    {
        /// <summary>
        /// Pulse length.
        /// </summary>
        public byte PulseLength { get; protected set; }

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="index">Index.</param>
        internal GetEnapiPulseLength(byte index) : base(index)
        {
        }
        #endregion

        #region Overriden methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A read request whose 1-byte payload is the Index being queried.
            MemoryStream memoryStream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_PULSE_LENGTH, 1));

            // The index byte is the only request payload.
            memoryStream.WriteByte(this.Index);

            return memoryStream.ToArray();
        }

        /// <inheritdoc />
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataOffset;
            // The trailing 2 is the echoed index byte plus the one length byte.
            uint numberOfBytes = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_PULSE_LENGTH), out dataOffset, 2);

            // The length is payload byte 1; byte 0, the echoed index, is skipped.
            this.PulseLength = dataBytes[dataOffset + 1];

            return numberOfBytes;
        }
        #endregion
    }

    /// <summary>
    /// Set Pulse length of index.
    /// </summary>
    internal class SetEnapiPulseLength : GetEnapiPulseLength
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="index">Index.</param>
        /// <param name="pulseLength">Pulse length.</param>
        internal SetEnapiPulseLength(byte index, byte pulseLength) : base(index)
        {
            // The length byte is stored as given and sent after the index.
            this.PulseLength = pulseLength;
        }
        #endregion

        #region Override methods
        /// <inheritdoc />
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // Declares 2 bytes: the index and then the length.
            MemoryStream memoryStream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_PULSE_LENGTH, 2));

            memoryStream.WriteByte(this.Index);
            // The length goes after the index, matching the parser's read at dataOffset + 1.
            memoryStream.WriteByte(this.PulseLength);

            return memoryStream.ToArray();
        }
        #endregion
    }
    #endregion
}
