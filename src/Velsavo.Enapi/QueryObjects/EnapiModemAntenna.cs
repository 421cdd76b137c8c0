using System;
using System.IO;
namespace Velsavo.Enapi.QueryObjects
{
    using Velsavo.Enapi.Models;
    using Velsavo.Enapi.Resources;

    #region GetEnapiModemAntenna class
    /// <summary>
    /// Read ModemAntenna command query object.
    /// </summary>
    internal class GetEnapiModemAntenna : AbstractEnapiQueryObject
    {
        #region PUBLIC METHODS & FIELDS
        /// <summary>
        /// Antenna result.
        /// </summary>
        public EnapiModemAntenna ModemAntenna { get; protected set; }
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Generates command request byte array.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>Command request byte array.</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            return base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_MODEM_ANTENNA, 0)).ToArray();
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
            // A one-byte payload is expected.
            UInt32 result = base.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_MODEM_ANTENNA, 0), out payloadOffset, 1);

            // Only the low two bits are kept, so upper bits are ignored and the value lies in 0 to
            // 3. Example: a byte of 0x06 gives 2.
            this.ModemAntenna = (EnapiModemAntenna)(dataBytes[payloadOffset] & 3);

            return result;
        }
        #endregion
    }
    #endregion
    #region SetEnapiModemAntenna class
    /// <summary>
    /// Write ModemAntenna command query object.
    /// </summary>
    internal class SetEnapiModemAntenna : GetEnapiModemAntenna
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="antenna">Antenna</param>
        internal SetEnapiModemAntenna(EnapiModemAntenna antenna)
        {
            // ProcessResponse is inherited from the getter, so a response parsed on this object
            // overwrites this value.
            this.ModemAntenna = antenna;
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
            MemoryStream request = base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_MODEM_ANTENNA, 1));
            // The enum's numeric value is written as a full byte. Reads keep only the low two
            // bits, so only values 0 to 3 read back unchanged.
            request.WriteByte((byte)this.ModemAntenna);

            return request.ToArray();
        }
        #endregion
    }
    #endregion
}
