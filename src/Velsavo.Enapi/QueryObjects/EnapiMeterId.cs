using System;
using System.IO;
namespace Velsavo.Enapi.QueryObjects
{
    using Velsavo.Enapi.Models;
    using Velsavo.Enapi.Resources;
    using Velsavo.Helpers;
    using Velsavo.Mbus;
    using Velsavo.Mbus.Models;

    #region GetEnapiMeterId class
    /// <summary>
    /// Read MeterId command query object.
    /// </summary>
    internal class GetEnapiMeterId : AbstractEnapiQueryObject
    {
        #region PUBLIC METHODS & FIELDS
        /// <summary>
        /// Meter ID result.
        /// </summary>
        public String MeterId { get; protected set; } = null;
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Generates command request byte array.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>Command request byte array.</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            return base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_METER_ID, 0)).ToArray();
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
            // Four payload bytes are expected, and they are converted to the identification number
            // string by MbusHelper.
            UInt32 result = base.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_METER_ID, 0), out payloadOffset, 4);

            this.MeterId = MbusHelper.BytesToIdentificationNumber(dataBytes, payloadOffset, 4);

            return result;
        }
        #endregion
    }
    #endregion
    #region SetEnapiMeterId class
    /// <summary>
    /// Write MeterId command query object.
    /// </summary>
    internal class SetEnapiMeterId : GetEnapiMeterId
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="meterId">Meter ID</param>
        internal SetEnapiMeterId(String meterId)
        {
            // Stored as given. Conversion to bytes happens in GenerateRequest, so a value that
            // cannot be converted fails there and not here.
            this.MeterId = meterId;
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
            // The header declares four payload bytes, the same size that GetEnapiMeterId reads
            // back.
            MemoryStream request = base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_METER_ID, 4));
            byte[] meterIdBytes = MbusHelper.IdentificationNumberToBytes(this.MeterId);
            request.Write(meterIdBytes, 0, meterIdBytes.Length);

            return request.ToArray();
        }
        #endregion
    }
    #endregion
}
