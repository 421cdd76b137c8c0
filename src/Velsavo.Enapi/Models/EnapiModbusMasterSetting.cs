using System;
using System.IO;
using Velsavo.Enapi.Resources;
using Velsavo.Modbus.Models;

namespace Velsavo.Enapi.Models
{
    /// <summary>
    /// Represents an ENAPI Modbus master setting posting in the modem.
    /// </summary>
    public class EnapiModbusMasterSetting : IEquatable<EnapiModbusMasterSetting>
    {
        /// <summary>
        /// Index of the transparent slot; the parameterless constructor uses it.
        /// </summary>
        public static readonly byte INDEX_TRANSPARENT = 0xFF;

        // Transparent: EnapiModbusMasterSetting index when there is no EnapiModbusMasterSettings posting with this index. The modem is to only use the
        // transparent setting when a Modbus request is posted in the transparent slot (request is sent at any interval).

        public static readonly byte REPEAT_MINUTES_DONT = 0x00;

        /// <summary>
        /// Per the RepeatMinutes description, this value clears the request and applies to the
        /// transparent slot only.
        /// </summary>
        public static readonly byte REPEAT_MINUTES_CLEAR_INDEX = 0xFF;

        /// <summary>
        /// Gets or sets the entry index of the EnapiModbusMasterSetting.
        /// </summary>
        public byte Index { get; protected set; }

        /// <summary>
        /// Gets or sets the details of the Modbus request.
        /// </summary>
        public ModbusRequest Request { get; protected set; }

        /// <summary>
        /// Gets or sets the number of minutes to repeat the Modbus request. Send the request once by setting the value to 0x00, clear the transparent request using 0xFF.
        /// </summary>
        public byte RepeatMinutes { get; protected set; }

        /// <summary>
        /// Gets or sets the serial baudrate at which to communicate.
        /// </summary>
        public EnapiModbusMasterSettingBaudrate Baudrate { get; protected set; }

        /// <summary>
        /// Gets or sets the serial stop bits at which to communicate.
        /// </summary>
        public EnapiModbusMasterSettingStopbits Stopbits { get; protected set; }

        /// <summary>
        /// Gets or sets the serial parity bits at which to communicate.
        /// </summary>
        public EnapiModbusMasterSettingParity Parity { get; protected set; }

        /// <summary>
        /// Gets or sets how to interpret the response from the slave. If set to true the response is to be interpreted as raw, otherwise as a normal ModBus command response.
        /// </summary>
        public EnapiModbusMasterSettingResponseType ResponseType { get; protected set; }

        /// <summary>
        /// Instantiates a new instance of the <see cref="EnapiModbusMasterSetting"/> class.
        /// </summary>
        public EnapiModbusMasterSetting()
            : this(EnapiModbusMasterSetting.INDEX_TRANSPARENT)
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="EnapiModbusMasterSetting"/> class.
        /// </summary>
        public EnapiModbusMasterSetting(byte index)
            : this(index, null)
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="EnapiModbusMasterSetting"/> class.
        /// </summary>
        /// <param name="index">The slot in which the request is posted to the modem.</param>
        /// <param name="request">A Modbus request to post to the modem memory.</param>
        public EnapiModbusMasterSetting(byte index, ModbusRequest request)
            : this(index, request, EnapiModbusMasterSetting.REPEAT_MINUTES_DONT)
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="EnapiModbusMasterSetting"/> class.
        /// </summary>
        /// <param name="index">The slot in which the request is posted to the modem.</param>
        /// <param name="request">A Modbus request to post to the modem memory.</param>
        /// <param name="responseType">Change the format of the response from the Modbus slave, raw or transparent Modbus format.</param>
        public EnapiModbusMasterSetting(byte index, ModbusRequest request, EnapiModbusMasterSettingResponseType responseType)
            : this(index, request, EnapiModbusMasterSetting.REPEAT_MINUTES_DONT, responseType)
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="EnapiModbusMasterSetting"/> class.
        /// </summary>
        /// <param name="index">The slot in which the request is posted to the modem.</param>
        /// <param name="request">A Modbus request to post to the modem memory.</param>
        /// <param name="repeatMinutes">The number of minutes to repeat request sending. The length of this value must be divisible by the
        /// modem configuration interval (MODTRCONF field, see the config.pdf documenation from the supplier). Send the request once by using
        /// 0x00, stop 0xFF (transparent slot only).</param>
        public EnapiModbusMasterSetting(byte index, ModbusRequest request, byte repeatMinutes)
            : this(index, request, repeatMinutes, EnapiModbusMasterSettingResponseType.ResponseWithCrc)
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="EnapiModbusMasterSetting"/> class.
        /// </summary>
        /// <param name="index">The slot in which the request is posted to the modem.</param>
        /// <param name="request">A Modbus request to post to the modem memory.</param>
        /// <param name="repeatMinutes">The number of minutes to repeat request sending. The length of this value must be divisible by the
        /// modem configuration interval (MODTRCONF field, see the config.pdf documenation from the supplier). Send the request once by using
        /// 0x00, stop 0xFF (transparent slot only).</param>
        /// <param name="responseType">Change the format of the response from the Modbus slave, raw or transparent Modbus format.</param>
        public EnapiModbusMasterSetting(byte index, ModbusRequest request, byte repeatMinutes,
            EnapiModbusMasterSettingResponseType responseType)
            : this(index, request, repeatMinutes, Enapi.DEFAULT_BAUDRATE, Enapi.DEFAULT_STOPBITS, Enapi.DEFAULT_PARITY,
                  responseType)
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="EnapiModbusMasterSetting"/> class.
        /// </summary>
        /// <param name="index">The slot in which the request is posted to the modem.</param>
        /// <param name="request">A Modbus request to post to the modem memory.</param>
        /// <param name="repeatMinutes">The number of minutes to repeat request sending. The length of this value must be divisible by the
        /// modem configuration interval (MODTRCONF field, see the config.pdf documenation from the supplier). Send the request once by using
        /// 0x00, stop 0xFF (transparent slot only).</param>
        /// <param name="baudrate">The serial baudrate at which to communicate.</param>
        /// <param name="stopbits">The Modbus serial stop bits at which to communicate.</param>
        /// <param name="parity">The Modbus serial parity bits at which to communicate.</param>
        public EnapiModbusMasterSetting(byte index, ModbusRequest request, byte repeatMinutes,
            EnapiModbusMasterSettingBaudrate baudrate, EnapiModbusMasterSettingStopbits stopbits,
            EnapiModbusMasterSettingParity parity)
            : this(index, request, repeatMinutes, baudrate, stopbits, parity, EnapiModbusMasterSettingResponseType.ResponseWithCrc)
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="EnapiModbusMasterSetting"/> class.
        /// </summary>
        /// <param name="index">The slot in which the request is posted to the modem.</param>
        /// <param name="request">A Modbus request to post to the modem memory.</param>
        /// <param name="repeatMinutes">The number of minutes to repeat request sending. The length of this value must be divisible by the
        /// modem configuration interval (MODTRCONF field, see the config.pdf documenation from the supplier). Send the request once by using
        /// 0x00, stop 0xFF (transparent slot only).</param>
        /// <param name="baudrate">The serial baudrate at which to communicate.</param>
        /// <param name="stopbits">The Modbus serial stop bits at which to communicate.</param>
        /// <param name="parity">The Modbus serial parity bits at which to communicate.</param>
        /// <param name="responseType">Change the format of the response from the Modbus slave, raw or transparent Modbus format.</param>
        public EnapiModbusMasterSetting(byte index, ModbusRequest request, byte repeatMinutes,
            EnapiModbusMasterSettingBaudrate baudrate, EnapiModbusMasterSettingStopbits stopbits,
            EnapiModbusMasterSettingParity parity, EnapiModbusMasterSettingResponseType responseType)
        {
            // Every other constructor ends here. Defaults along the chain are the transparent
            // index, no request, REPEAT_MINUTES_DONT, the Enapi default baud rate, stop bits and
            // parity, and ResponseWithCrc. No value is range-checked, including repeatMinutes
            // against the modem interval.
            Index = index;
            Request = request;
            RepeatMinutes = repeatMinutes;
            Baudrate = baudrate;
            Stopbits = stopbits;
            Parity = parity;
            ResponseType = responseType;
        }

        #region Binary methods

        /// <summary>
        /// Creates an instance of the <see cref="EnapiModbusMasterSetting"/> class from a byte array.
        /// </summary>
        /// <param name="dataBytes">A byte array with the data to be converted.</param>
        /// <param name="dataBytesOffset">The offset in the byte array when the payload starts.</param>
        /// <param name="packetLength">The length of the payload in bytes.</param>
        /// <returns>Always null, as decoding is not supported.</returns>
        public static EnapiModbusMasterSetting CreateFromBytes(byte[] dataBytes, int dataBytesOffset,
            int packetLength)
        {
            if (dataBytes == null)
            {
                throw new Exception(Resources.Enapi.MissingDataPacket);
            }

            // Plain int arithmetic. An offset beyond the array end gives a negative remainder and
            // throws. These checks still throw on missing or short input even though no decoding
            // follows.
            if (dataBytes.Length - dataBytesOffset < packetLength)
            {
                throw new Exception(Resources.Enapi.DataPacketTooShort);
            }

            // Callers receive null even when both checks pass, so they must handle a null result.
            return null;
        }

        /// <summary>
        /// Transforms this instance to a byte array.
        /// </summary>
        /// <returns>A byte array representing the content of this instance.</returns>
        public byte[] ToBytes()
        {
            // Layout: a two-byte index field, then one byte each for repeat minutes, baud rate,
            // stop bits, parity and response type, then the encoded request if present. The header
            // is therefore 7 bytes and the request starts at offset 7.
            MemoryStream ms = new MemoryStream();

            // The one-byte Index is widened to a two-byte field, which is why the header is 7
            // bytes rather than 6.
            ms.Write(Velsavo.Helpers.ByteHelper.UnsignedShortToBytes(Index, true), 0, 2);
            ms.WriteByte(RepeatMinutes);
            // Casting an enum to byte keeps only the low byte of its underlying value.
            ms.WriteByte((byte)Baudrate);
            ms.WriteByte((byte)Stopbits);
            ms.WriteByte((byte)Parity);
            ms.WriteByte((byte)ResponseType);

            // With no request, only the 7-byte header is sent.
            if (Request != null)
            {
                // The CRC flag is true only for ResponseWithCrc. This ties how the request is
                // encoded to the response-type byte written just above.
                byte[] requestBytes = Velsavo.Modbus.ModbusHelper.EncodeRequest(Request, ResponseType == EnapiModbusMasterSettingResponseType.ResponseWithCrc);
                ms.Write(requestBytes, 0, requestBytes.Length);
            }

            return ms.ToArray();
        }

        #endregion
        #region Equals overrides

        public bool Equals(EnapiModbusMasterSetting other)
        {
            if (other == null)
            {
                return false;
            }

            // Unlike EnapiManufacturerToRoute, every field including the request takes part in
            // equality.
            if (Index != other.Index)
            {
                return false;
            }

            if (RepeatMinutes != other.RepeatMinutes)
            {
                return false;
            }

            if (Baudrate != other.Baudrate)
            {
                return false;
            }

            if (Stopbits != other.Stopbits)
            {
                return false;
            }

            if (Parity != other.Parity)
            {
                return false;
            }

            if (ResponseType != other.ResponseType)
            {
                return false;
            }

            // The request comparison is delegated to ModbusRequest.Equals. Two null requests are
            // equal, and a null request never equals a non-null one.
            if (Request != null)
            {
                return Request.Equals(other.Request);
            }

            if (other.Request != null)
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
