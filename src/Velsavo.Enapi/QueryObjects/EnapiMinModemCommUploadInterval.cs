using System;
using System.IO;
namespace Velsavo.Enapi.QueryObjects
{
    using Velsavo.Enapi.Models;
    using Velsavo.Enapi.Resources;

    #region GetEnapiMinModemCommUploadInterval class
    /// <summary>
    /// Read MinModemCommUploadInterval command query object.
    /// </summary>
    internal class GetEnapiMinModemCommUploadInterval : AbstractEnapiQueryObject
    {
        #region PUBLIC METHODS & FIELDS
        /// <summary>
        /// Minimum interval result.
        /// </summary>
        public byte MinInterval { get; protected set; } = 0;
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Generates command request byte array.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>Command request byte array.</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A read request is only the command header, with no payload.
            return base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_MIN_MODEM_COMM_UPLOAD_INTERVAL, 0)).ToArray();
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
            // The reply must match the read command and carry exactly one byte.
            UInt32 result = base.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_MIN_MODEM_COMM_UPLOAD_INTERVAL, 0), out payloadOffset, 1);

            // The whole byte is taken as the interval. The full 0–255 range passes through
            // unchanged.
            this.MinInterval = dataBytes[payloadOffset];

            return result;
        }
        #endregion
    }
    #endregion
    #region SetEnapiMinModemCommUploadInterval class
    /// <summary>
    /// Write MinModemCommUploadInterval command query object.
    /// </summary>
    internal class SetEnapiMinModemCommUploadInterval : GetEnapiMinModemCommUploadInterval
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="minInterval">Min interval</param>
        internal SetEnapiMinModemCommUploadInterval(byte minInterval)
        {
            // Held only to build the request. The inherited ProcessResponse overwrites it with the
            // device's reply.
            this.MinInterval = minInterval;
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
            // The declared length of 1 has to match the single byte written next.
            MemoryStream request = base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_MIN_MODEM_COMM_UPLOAD_INTERVAL, 1));
            request.WriteByte(this.MinInterval);

            return request.ToArray();
        }
        #endregion
    }
    #endregion
}
