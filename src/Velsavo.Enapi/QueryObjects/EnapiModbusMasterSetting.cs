/*
 * Builds and parses the payloads for reading and writing a Modbus master setting by index, and for
 * reading which setting indexes are in use. The read request sends a one-byte index. Its response
 * holds six fixed bytes, followed by an encoded Modbus request when the payload is longer than six
 * bytes. The write class extends the reader and reuses its Setting property. It emits the same
 * six-byte layout plus the encoded request, and in both directions the response type decides
 * whether that request carries a CRC. The used-indexes reader turns an eight-byte bitmask into the
 * list of set bit positions.
 */
using System;
using System.Collections.Generic;
using System.IO;
namespace Velsavo.Enapi.QueryObjects
{
    using Velsavo.Enapi.Models;
    using Velsavo.Enapi.Resources;
    using Velsavo.Helpers;
    using Velsavo.Modbus;
    using Velsavo.Modbus.Models;

    #region GetEnapiModbusMasterSetting class
    /// <summary>
    /// Read ModbusMasterSetting command query object.
    /// </summary>
    internal class GetEnapiModbusMasterSetting : AbstractEnapiQueryIndexedObject
    {
        #region PUBLIC METHODS & FIELDS
        /// <summary>
        /// Modbus master setting result.
        /// </summary>
        public EnapiModbusMasterSetting Setting { get; protected set; } = null;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="index">Index</param>
        internal GetEnapiModbusMasterSetting(byte index) : base(index)
        {
            this.Setting = null;
        }
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Generates command request byte array.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>Command request byte array.</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // An index at or above MAX_NBR_OF_INDEXES is rejected before any request bytes are
            // built.
            if (this.Index >= EnapiModbusMasterSettings.MAX_NBR_OF_INDEXES)
            {
                throw new Exception("Invalid Modbus master setting index");
            }
            // The payload length of 1 declared here must match the single index byte written next.
            MemoryStream request = base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_MODBUS_MASTER_SETTING, 1));
            request.WriteByte(this.Index);

            return request.ToArray();
        }
        /// <summary>
        /// Process command response from supplied data.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <param name="dataBytes">Data byte array which contains command response.</param>
        /// <param name="dataBytesOffset">Byte offset to start reading command response from.</param>
        /// <returns>Length in bytes of processed command response data.</returns>
        internal override UInt32 ProcessResponse(EnapiVersion version, byte[] dataBytes, UInt32 dataBytesOffset)
        {
            UInt32 payloadOffset, payloadLength;
            // The payload length is kept because the payload can run past the six fixed bytes into
            // an encoded Modbus request.
            UInt32 result = base.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_MODBUS_MASTER_SETTING, 0), out payloadOffset, out payloadLength, 6);
            int startOffset = (int)payloadOffset;

            // Payload byte 0 is not read; the setting takes its index from this.Index instead.
            byte repeatMinutes = dataBytes[startOffset + 1];
            // Each enum code at payload bytes 2 to 5 is parsed with its Unknown member supplied as
            // the fallback.
            EnapiModbusMasterSettingBaudrate baudrate = EnumHelper.ParseEnum<EnapiModbusMasterSettingBaudrate>(dataBytes[startOffset + 2], EnapiModbusMasterSettingBaudrate.Unknown);
            EnapiModbusMasterSettingStopbits stopbits = EnumHelper.ParseEnum<EnapiModbusMasterSettingStopbits>(dataBytes[startOffset + 3], EnapiModbusMasterSettingStopbits.Unknown);
            EnapiModbusMasterSettingParity parity = EnumHelper.ParseEnum<EnapiModbusMasterSettingParity>(dataBytes[startOffset + 4], EnapiModbusMasterSettingParity.Unknown);
            EnapiModbusMasterSettingResponseType responseType = EnumHelper.ParseEnum<EnapiModbusMasterSettingResponseType>(dataBytes[startOffset + 5], EnapiModbusMasterSettingResponseType.Unknown);

            ModbusRequest modbusRequest = null;

            // For example, a payload length of 6 leaves modbusRequest null, while a length of 14
            // decodes the request from the eight bytes starting at payload offset 6.
            if (payloadLength > 6)
            {
                Boolean hasCrc = false;
                // Whether the stored request ends in a CRC is taken from the response type byte
                // parsed above, matching the rule the write path uses when encoding.
                if (responseType == EnapiModbusMasterSettingResponseType.ResponseWithCrc)
                    hasCrc = true;
                modbusRequest = ModbusHelper.DecodeRequest(dataBytes, (UInt32)(startOffset + 6), hasCrc);
            }

            // The index and the decoded fields are combined into a new setting object, which
            // replaces any earlier result.
            this.Setting = new EnapiModbusMasterSetting(this.Index, modbusRequest, repeatMinutes, baudrate, stopbits, parity, responseType);

            return result;
        }
        #endregion
    }
    #endregion
    #region SetEnapiModbusMasterSetting class
    /// <summary>
    /// Write ModbusMasterSetting command query object.
    /// </summary>
    internal class SetEnapiModbusMasterSetting : GetEnapiModbusMasterSetting
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="setting">Modbus master setting.</param>
        internal SetEnapiModbusMasterSetting(EnapiModbusMasterSetting setting) : base(setting.Index)
        {
            // The write request is built from this setting, so ProcessResponse on this object
            // would overwrite it with the device's reply.
            this.Setting = setting;
        }
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Generates command request byte array.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>Command request byte array.</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A transparent index must keep its repeat minutes at REPEAT_MINUTES_DONT; any other
            // value throws before any bytes are produced.
            if ((this.Setting.Index == EnapiModbusMasterSetting.INDEX_TRANSPARENT) && (this.Setting.RepeatMinutes != EnapiModbusMasterSetting.REPEAT_MINUTES_DONT))
            {
                throw new Exception("Repeat message can't be set for transparent index!");
            }
            if ((this.Setting.Index == EnapiModbusMasterSetting.INDEX_TRANSPARENT) && (this.Setting.RepeatMinutes == EnapiModbusMasterSetting.REPEAT_MINUTES_CLEAR_INDEX))
            {
                throw new Exception("Can't 'clear' a transparent index!");
            }

            // The length starts at the six fixed bytes and grows by the size of the encoded
            // request. For example, an 8-byte encoded request gives 14. The total must be known
            // before the header is generated, so encoding happens first.
            UInt32 payloadLength = 6;
            byte[] requestBytes = null;

            if (this.Setting.Request != null)
            {
                Boolean hasCrc = false;
                // The CRC flag follows the same response-type rule the reader uses to decode, so a
                // setting written and then read back is framed the same way.
                if (this.Setting.ResponseType == EnapiModbusMasterSettingResponseType.ResponseWithCrc)
                    hasCrc = true;
                requestBytes = ModbusHelper.EncodeRequest(this.Setting.Request, hasCrc);

                payloadLength += Convert.ToUInt32(requestBytes.Length);
            }

            MemoryStream request = base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_MODBUS_MASTER_SETTING, payloadLength));

            // The field order matches the offsets ProcessResponse reads: index at 0, repeat
            // minutes at 1, then baudrate, stop bits, parity and response type at 2 to 5.
            request.WriteByte(this.Setting.Index);
            request.WriteByte(this.Setting.RepeatMinutes);
            request.WriteByte((byte)this.Setting.Baudrate);
            request.WriteByte((byte)this.Setting.Stopbits);
            request.WriteByte((byte)this.Setting.Parity);
            request.WriteByte((byte)this.Setting.ResponseType);
            // With no request attached, only the six fixed bytes are sent, which agrees with the
            // unchanged payload length of 6.
            if (requestBytes != null)
            {
                request.Write(requestBytes, 0, requestBytes.Length);
            }

            return request.ToArray();
        }
        #endregion
    }
    #endregion

    #region GetEnapiModbusMasterUsedSettingIndexes class
    /// <summary>
    /// Read command query object.
    /// </summary>
    internal class GetEnapiModbusMasterUsedSettingIndexes : AbstractEnapiQueryObject
    {
        #region PUBLIC METHODS & FIELDS
        /// <summary>
        /// Indexes result.
        /// </summary>
        public Int32[] Indexes { get; protected set; } = null;
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Generates command request byte array.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>Command request byte array.</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            MemoryStream request = base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_MODBUS_MASTER_USED_SETTING_INDEXES, 0));
            return request.ToArray();
        }
        /// <summary>
        /// Process command response from supplied data.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <param name="dataBytes">Data byte array which contains command response.</param>
        /// <param name="dataBytesOffset">Byte offset to start reading command response from.</param>
        /// <returns>Length in bytes of processed command response data.</returns>
        internal override UInt32 ProcessResponse(EnapiVersion version, byte[] dataBytes, UInt32 dataBytesOffset)
        {
            UInt32 payloadOffset;
            // Exactly eight payload bytes are expected, read as one unsigned 64-bit bitmask.
            UInt32 result = base.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_MODBUS_MASTER_USED_SETTING_INDEXES, 0), out payloadOffset, 8);

            UInt64 indexesUnsignedLong = ByteHelper.BytesToUnsignedLong(dataBytes, payloadOffset, true);
            List<Int32> resultList = new List<Int32>();
            // Bit i set means index i is in use, so the indexes come out in ascending order. For
            // example, a mask of 0x5 (bits 0 and 2) yields {0, 2}, and a zero mask yields an empty
            // array.
            for (int i = 0; i < 64; i++)
            {
                // The mask is rebuilt on each pass as 1L shifted by i; the cast to Int64 keeps all
                // 64 bits, so bit 63 is tested as well.
                Int64 mask = 1L;
                mask <<= i;
                if (((Int64)indexesUnsignedLong & mask) != 0)
                {
                    resultList.Add(i);
                }
            }
            this.Indexes = resultList.ToArray();

            return result;
        }
        #endregion
    }
    #endregion
}
