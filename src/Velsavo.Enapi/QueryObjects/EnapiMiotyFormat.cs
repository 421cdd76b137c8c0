using System;
using System.IO;
namespace Velsavo.Enapi.QueryObjects
{
    using Velsavo.Enapi.Models;
    using Velsavo.Enapi.Resources;

    #region GetEnapiMiotyFormat class
    /// <summary>
    /// Read MiotyFormat command query object.
    /// </summary>
    internal class GetEnapiMiotyFormat : AbstractEnapiQueryObject
    {
        #region PUBLIC METHODS & FIELDS
        /// <summary>
        /// Format result.
        /// </summary>
        public EnapiMiotyFormat Format { get; protected set; }
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Generates command request byte array.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>Command request byte array.</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // This command comes from extension table 1, not the base command set.
            return base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_MIOTY_FORMAT, 0)).ToArray();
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
            UInt32 result = base.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_MIOTY_FORMAT, 0), out payloadOffset, 1);

            // The enum cast does not check the value. A byte with no defined member is kept as its
            // raw number.
            this.Format = (EnapiMiotyFormat)dataBytes[payloadOffset];

            return result;
        }
        #endregion
    }
    #endregion
    #region SetEnapiMiotyFormat class
    /// <summary>
    /// Write MiotyFormat command query object.
    /// </summary>
    internal class SetEnapiMiotyFormat : GetEnapiMiotyFormat
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="format">Format</param>
        internal SetEnapiMiotyFormat(EnapiMiotyFormat format)
        {
            // Held only to build the request. The inherited ProcessResponse overwrites it with the
            // device's reply.
            this.Format = format;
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
            MemoryStream request = base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_SET_MIOTY_FORMAT, 1));
            // Written as one byte to match the one byte read back and the declared length of 1.
            request.WriteByte((byte)this.Format);

            return request.ToArray();
        }
        #endregion
    }
    #endregion
}
