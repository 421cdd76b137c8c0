using System;
using System.IO;
namespace Velsavo.Enapi.QueryObjects
{
    using Velsavo.Enapi.Models;
    using Velsavo.Enapi.Resources;
    using Velsavo.Helpers;

    #region GetEnapiMaxDevices class
    /// <summary>
    /// Read MaxDevices command query object.
    /// </summary>
    internal class GetEnapiMaxDevices : AbstractEnapiQueryObject
    {
        #region PUBLIC METHODS & FIELDS
        /// <summary>
        /// Max devices result.
        /// </summary>
        public UInt16 MaxDevices { get; protected set; } = 0;
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Generates command request byte array.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>Command request byte array.</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A read request is only the command header, with a declared payload length of zero.
            return base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_MAX_DEVICES, 0)).ToArray();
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
            // The reply must match the read command and carry 2 payload bytes. Set objects inherit
            // this, so their reply is checked the same way.
            UInt32 result = base.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_MAX_DEVICES, 0), out payloadOffset, 2);

            // Uses the same byte-order flag as SetEnapiMaxDevices, so a written value reads back
            // unchanged.
            this.MaxDevices = ByteHelper.BytesToUnsignedShort(dataBytes, payloadOffset, true);

            return result;
        }
        #endregion
    }
    #endregion
    #region SetEnapiMaxDevices class
    /// <summary>
    /// Write MaxDevices command query object.
    /// </summary>
    internal class SetEnapiMaxDevices : GetEnapiMaxDevices
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="maxDevices">Max devices</param>
        internal SetEnapiMaxDevices(UInt16 maxDevices)
        {
            // Held only to build the request. Processing the inherited reply overwrites it with
            // the device's value.
            this.MaxDevices = maxDevices;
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
            // The declared length of 2 must equal the two bytes written below.
            MemoryStream request = base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_SET_MAX_DEVICES, 2));
            request.Write(ByteHelper.UnsignedShortToBytes(this.MaxDevices, true), 0, 2);

            return request.ToArray();
        }
        #endregion
    }
    #endregion

    #region GetEnapiMaxHops class
    /// <summary>
    /// Read MaxHops command query object.
    /// </summary>
    internal class GetEnapiMaxHops : AbstractEnapiQueryObject
    {
        #region PUBLIC METHODS & FIELDS
        /// <summary>
        /// Max hops result.
        /// </summary>
        public byte MaxHops { get; protected set; } = 0;
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Generates command request byte array.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>Command request byte array.</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            return base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_MAX_HOPS, 0)).ToArray();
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
            UInt32 result;

            try
            {
                // Tries the normal MAX_HOPS reply first. Any exception from that check makes it
                // try again against ENAPI_MAX_HOPS_DUMMY.
                result = base.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_MAX_HOPS, 0), out payloadOffset, 1);
            }
            catch (Exception)
            {
                // If this second check also fails, its exception goes to the caller.
                result = base.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_MAX_HOPS_DUMMY, 0), out payloadOffset, 1);
            }

            // One byte is read from whichever command matched.
            this.MaxHops = dataBytes[payloadOffset];

            return result;
        }
        #endregion
    }
    #endregion
    #region SetEnapiMaxHops class
    /// <summary>
    /// Write MaxHops command query object.
    /// </summary>
    internal class SetEnapiMaxHops : GetEnapiMaxHops
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="maxHops">Max hops</param>
        internal SetEnapiMaxHops(byte maxHops)
        {
            this.MaxHops = maxHops;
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
            // The declared length of 1 covers the single byte written next.
            MemoryStream request = base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_MAX_HOPS, 1));
            request.WriteByte(this.MaxHops);

            return request.ToArray();
        }
        #endregion
    }
    #endregion
}
