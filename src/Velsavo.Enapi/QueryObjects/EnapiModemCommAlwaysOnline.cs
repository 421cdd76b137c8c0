using System;
using System.IO;
namespace Velsavo.Enapi.QueryObjects
{
    using Velsavo.Enapi.Models;
    using Velsavo.Enapi.Resources;

    #region GetEnapiModemCommAlwaysOnline class
    /// <summary>
    /// Read ModemCommAlwaysOnline command query object.
    /// </summary>
    internal class GetEnapiModemCommAlwaysOnline : AbstractEnapiQueryObject
    {
        #region PUBLIC METHODS & FIELDS
        /// <summary>
        /// Enabled result.
        /// </summary>
        public Boolean Enabled { get; protected set; } = false;
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Generates command request byte array.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>Command request byte array.</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            return base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_MODEM_COMM_ALWAYS_ONLINE, 0)).ToArray();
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
            UInt32 result = base.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_MODEM_COMM_ALWAYS_ONLINE, 0), out payloadOffset, 1);

            // Any non-zero byte reads as true; only 0 reads as false.
            this.Enabled = Convert.ToBoolean(dataBytes[payloadOffset]);

            return result;
        }
        #endregion
    }
    #endregion
    #region SetEnapiModemCommAlwaysOnline class
    /// <summary>
    /// Write ModemCommAlwaysOnline command query object.
    /// </summary>
    internal class SetEnapiModemCommAlwaysOnline : GetEnapiModemCommAlwaysOnline
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="enabled">Enabled</param>
        internal SetEnapiModemCommAlwaysOnline(Boolean enabled)
        {
            // ProcessResponse is inherited from the getter, so parsing a response on this object
            // replaces Enabled.
            this.Enabled = enabled;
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
            MemoryStream request = base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_MODEM_COMM_ALWAYS_ONLINE, 1));
            // Convert.ToByte writes true as 1 and false as 0.
            request.WriteByte(Convert.ToByte(this.Enabled));

            return request.ToArray();
        }
        #endregion
    }
    #endregion
}
