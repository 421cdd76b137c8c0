using System;
using System.IO;
namespace Velsavo.Enapi.QueryObjects
{
    using Velsavo.Enapi.Models;
    using Velsavo.Enapi.Resources;
    using Velsavo.Helpers;
    using Velsavo.Mbus;
    using Velsavo.Mbus.Models;

    #region GetEnapiManufacturerToRoute class
    /// <summary>
    /// Read MbusConversion command query object.
    /// </summary>
    internal class GetEnapiManufacturerToRoute : AbstractEnapiQueryIndexedObject
    {
        #region PUBLIC METHODS & FIELDS
        /// <summary>
        /// Manufacturer to route model result.
        /// </summary>
        public EnapiManufacturerToRoute ManufacturerToRoute { get; protected set; } = null;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="index">Index</param>
        internal GetEnapiManufacturerToRoute(byte index) : base(index)
        { }
        #endregion

        #region PROTECTED METHODS
        /// <summary>
        /// Generates command request byte array.
        /// </summary>
        /// <param name="version">Data version.</param>
        /// <returns>Command request byte array.</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The header declares one payload byte: the table index written next.
            MemoryStream request = base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_MANUFACTURES_TO_ROUTE, 1));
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
            UInt32 payloadOffset;
            UInt32 payloadLength;
            // This reply has no fixed size. The payload length comes back from validation and is
            // passed to the model parser.
            UInt32 result = base.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_MANUFACTURES_TO_ROUTE, 0), out payloadOffset, out payloadLength, null);

            // Replaces any value already held. After a Set, this is the device's reply and no
            // longer the model that was sent.
            this.ManufacturerToRoute = EnapiManufacturerToRoute.CreateFromBytes(version, dataBytes, payloadOffset, payloadLength);

            return result;
        }
        #endregion
    }
    #endregion
    #region SetEnapiManufacturerToRoute class
    /// <summary>
    /// Write MbusConversion command query object.
    /// </summary>
    internal class SetEnapiManufacturerToRoute : GetEnapiManufacturerToRoute
    {
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="manufacturerToRoute">Manufacturer to route</param>
        internal SetEnapiManufacturerToRoute(EnapiManufacturerToRoute manufacturerToRoute) : base(manufacturerToRoute.Index)
        {
            // The index is taken from the model in the base call, so a null model throws before
            // this line runs.
            this.ManufacturerToRoute = manufacturerToRoute;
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
            // Serialized first because its length must go into the header before the bytes are
            // written.
            byte[] manufacturerToRouteBytes = this.ManufacturerToRoute.ToBytes(version);

            MemoryStream request = base.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_MANUFACTURES_TO_ROUTE, Convert.ToUInt32(manufacturerToRouteBytes.Length)));
            request.Write(manufacturerToRouteBytes, 0, manufacturerToRouteBytes.Length);

            return request.ToArray();
        }
        #endregion
    }
    #endregion
}
