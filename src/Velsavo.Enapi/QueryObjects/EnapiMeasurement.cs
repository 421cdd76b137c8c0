using System;
using System.IO;
namespace Velsavo.Enapi.QueryObjects
{
    using Velsavo.Enapi.Models;
    using Velsavo.Enapi.Resources;
    using Velsavo.Helpers;

    #region GetEnapiMeasurement class
    /// <summary>
    /// Read Measurement command query object.
    /// </summary>
    internal class GetEnapiMeasurement : AbstractEnapiQueryObject
    {
        #region PUBLIC METHODS & FIELDS
        /// <summary>
        /// Measurement result.
        /// </summary>
        public UInt32 Measurement { get; protected set; } = 0;
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Generates command request byte array.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>Command request byte array.</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            return base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_GET_MEASUREMENT, 0)).ToArray();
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
            // The reply must carry 4 bytes, decoded as one unsigned 32-bit value.
            UInt32 result = base.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_GET_MEASUREMENT, 0), out payloadOffset, 4);

            // Measurement stays 0 until a reply has been processed.
            this.Measurement = ByteHelper.BytesToUnsignedInt(dataBytes, payloadOffset, true);

            return result;
        }
        #endregion
    }
    #endregion
    #region SetEnapiMeasurement class
    /// <summary>
    /// Write Measurement command query object.
    /// </summary>
    internal class SetEnapiMeasurement : GetEnapiMeasurement
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        internal SetEnapiMeasurement()
        {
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
            // This SET request carries no payload, so the header length is 0. Measurement is
            // filled only from the reply, through the inherited ProcessResponse.
            return base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_MEASUREMENT, 0)).ToArray();
        }
        #endregion
    }
    #endregion
}
