using System;
using System.IO;
namespace Velsavo.Enapi.QueryObjects
{
    using Velsavo.Enapi.Models;
    using Velsavo.Enapi.Resources;
    using Velsavo.Mbus;
    using Velsavo.Mbus.Models;

    #region GetEnapiMbusMode class
    /// <summary>
    /// Read MbusMode command query object.
    /// </summary>
    internal class GetEnapiMbusMode : AbstractEnapiQueryObject
    {
        #region PUBLIC METHODS & FIELDS
        /// <summary>
        /// Input mode result.
        /// </summary>
        public byte InputMode { get; protected set; } = 0;
        /// <summary>
        /// Output mode result.
        /// </summary>
        public byte OutputMode { get; protected set; } = 0;
        /// <summary>
        /// Output mode format result.
        /// </summary>
        public byte OutputModeFormat { get; protected set; } = 0;
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Generates command request byte array.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>Command request byte array.</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            return base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_MBUS_MODE, 0)).ToArray();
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
            // The reply must carry exactly three bytes, read in the order input mode, output mode,
            // output mode format.
            UInt32 result = base.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_MBUS_MODE, 0), out payloadOffset, 3);

            this.InputMode = dataBytes[payloadOffset];
            this.OutputMode = dataBytes[payloadOffset + 1];
            this.OutputModeFormat = dataBytes[payloadOffset + 2];

            return result;
        }
        #endregion
    }
    #endregion
    #region SetEnapiMbusMode class
    /// <summary>
    /// Write MbusMode command query object.
    /// </summary>
    internal class SetEnapiMbusMode : GetEnapiMbusMode
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        internal SetEnapiMbusMode(byte inputMode, byte outputMode, byte outputModeFormat)
        {
            // Held only to build the request. The inherited ProcessResponse replaces all three
            // with the device's reply.
            this.InputMode = inputMode;
            this.OutputMode = outputMode;
            this.OutputModeFormat = outputModeFormat;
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
            // The declared length of 3 and the write order below must match the read order in
            // GetEnapiMbusMode.ProcessResponse.
            MemoryStream request = base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_MBUS_MODE, 3));
            request.WriteByte(this.InputMode);
            request.WriteByte(this.OutputMode);
            request.WriteByte(this.OutputModeFormat);

            return request.ToArray();
        }
        #endregion
    }
    #endregion
}
