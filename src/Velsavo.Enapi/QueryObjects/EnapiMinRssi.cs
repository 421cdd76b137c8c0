using System;
using System.IO;
namespace Velsavo.Enapi.QueryObjects
{
    using Velsavo.Enapi.Models;
    using Velsavo.Enapi.Resources;

    #region GetEnapiMinRssi class
    /// <summary>
    /// Read MinRssi command query object.
    /// </summary>
    internal class GetEnapiMinRssi : AbstractEnapiQueryObject
    {
        #region PUBLIC METHODS & FIELDS
        /// <summary>
        /// Min RSSI result.
        /// </summary>
        public byte RSSI { get; protected set; } = 0;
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
            return base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_MIN_RSSI, 0)).ToArray();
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
            UInt32 result = base.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_MIN_RSSI, 0), out payloadOffset, 1);

            // Stored as a raw unsigned byte. No scaling or sign conversion is applied here.
            this.RSSI = dataBytes[payloadOffset];

            return result;
        }
        #endregion
    }
    #endregion
    #region SetEnapiMinRssi class
    /// <summary>
    /// Write MinRssi command query object.
    /// </summary>
    internal class SetEnapiMinRssi : GetEnapiMinRssi
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="rssi">Rssi</param>
        internal SetEnapiMinRssi(byte rssi)
        {
            // Held only to build the request. Processing the inherited reply replaces it with the
            // device's value.
            this.RSSI = rssi;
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
            // The declared length of 1 covers the single RSSI byte written next.
            MemoryStream request = base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_MIN_RSSI, 1));
            request.WriteByte(this.RSSI);

            return request.ToArray();
        }
        #endregion
    }
    #endregion
}
