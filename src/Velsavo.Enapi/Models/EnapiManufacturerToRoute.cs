using Velsavo.Enapi.Resources;
using Velsavo.Mbus;
using Velsavo.Mbus.Models;
using System;
using System.IO;

namespace Velsavo.Enapi.Models
{
    /// <summary>
    /// Represents a manufacturer code together with an index and filtering information.
    /// </summary>
    public class EnapiManufacturerToRoute : IEquatable<EnapiManufacturerToRoute>
    {
        /// <summary>
        /// The value to flag a wildcard for manufacturer code
        /// </summary>
        private static readonly byte[] MANUFACTURER_WILDCARD = new byte[] { 0xFF, 0xFF };

        /// <summary>
        /// The maximum number of manufacturer indexes.
        /// </summary>
        public static readonly byte MAX_NBR_OF_INDEXES = 12;

        /// <summary>
        /// Gets the index in the modem holding the stored route.
        /// </summary>
        public byte Index { get; protected set; }

        /// <summary>
        /// Gets the M-Bus manufacturer code (two letters).
        /// </summary>
        public string ManufacturerCode { get; protected set; }

        /// <summary>
        /// Gets the M-Bus device type (null for wildcard).
        /// </summary>
        public MbusDeviceType? DeviceType { get; internal set; }

        /// <summary>
        /// Gets the M-Bus version (null for wildcard)
        /// </summary>
        public byte? Version { get; internal set; }

        /// <summary>
        /// Gets the filter suppression (null if filter suppression is not used).
        /// </summary>
        public EnapiManufacturerToRouteFilterSuppression? FilterSuppression { get; internal set; }

        /// <summary>
        /// Instantiates a new instance of the <see cref="EnapiManufacturerToRoute"/> class.
        /// </summary>
        public EnapiManufacturerToRoute(byte index, string manufacturerCode)
            : this(index, manufacturerCode, null, null, null)
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="EnapiManufacturerToRoute"/> class.
        /// </summary>
        public EnapiManufacturerToRoute(byte index, string manufacturerCode, MbusDeviceType? deviceType,
            byte? version, EnapiManufacturerToRouteFilterSuppression? filterSuppression)
        {
            Index = index;
            ManufacturerCode = manufacturerCode;
            DeviceType = deviceType;
            Version = version;
            FilterSuppression = filterSuppression;
        }

        #region Binary methods

        /// <summary>
        /// Creates an instance of the <see cref="EnapiManufacturerToRoute"/> class from a byte array.
        /// </summary>
        /// <param name="version">The version of the protocol.</param>
        /// <param name="dataBytes">A byte array with the data to be converted.</param>
        /// <param name="dataBytesOffset">The offset in the byte array when the payload starts.</param>
        /// <param name="payloadLength">The length of the payload in bytes.</param>
        /// <returns>An instance of the <see cref="EnapiManufacturerToRoute"/> class.</returns>
        public static EnapiManufacturerToRoute CreateFromBytes(EnapiVersion version, byte[] dataBytes,
            uint dataBytesOffset, uint payloadLength)
        {
            if (dataBytes == null)
            {
                throw new Exception(Resources.Enapi.MissingDataPacket);
            }

            // Needs at least the index byte plus the two-byte manufacturer code, so 3 bytes. An
            // int minus a uint is computed as long, so an offset past the end of the array gives a
            // negative remainder and throws here instead of wrapping around.
            if (dataBytes.Length - dataBytesOffset < payloadLength || payloadLength < 3)
            {
                throw new Exception(Resources.Enapi.DataPacketTooShort);
            }

            // Payload layout: byte 0 is the index, bytes 1-2 the manufacturer code, then optional
            // device type (3), version (4) and filter suppression (5). For example, a payload
            // length of 5 fills DeviceType and Version and leaves FilterSuppression null.
            byte index = dataBytes[dataBytesOffset + 0];
            string manufacturerCode = MbusHelper.BytesToManufacturerCode(dataBytes, dataBytesOffset + 1);

            // The two-argument constructor leaves the optional fields null, so any byte missing
            // from the payload stays null.
            EnapiManufacturerToRoute ret = new EnapiManufacturerToRoute(index, manufacturerCode);

            // Optional fields are positional: each is read only when the payload reaches its
            // offset. Bytes beyond offset 5 are ignored.
            if (payloadLength >= 0x04)
            {
                ret.DeviceType = (MbusDeviceType)dataBytes[dataBytesOffset + 3];
            }

            if (payloadLength >= 0x05)
            {
                ret.Version = dataBytes[dataBytesOffset + 4];
            }

            if (payloadLength >= 0x06)
            {
                ret.FilterSuppression = (EnapiManufacturerToRouteFilterSuppression)dataBytes[dataBytesOffset + 5];
            }

            return ret;
        }

        /// <summary>
        /// Transforms this instance to a byte array.
        /// </summary>
        /// <param name="version">The ENAPI version for encoding.</param>
        /// <returns>A byte array representing the content of this instance.</returns>
        public byte[] ToBytes(EnapiVersion version)
        {
            // Writes the same layout CreateFromBytes reads. Optional fields are appended in fixed
            // order and left out when null, so the result is 3 to 6 bytes long.
            MemoryStream ms = new MemoryStream();

            ms.WriteByte(Index);

            if (!String.IsNullOrEmpty(ManufacturerCode))
            {
                byte[] manufacturerCodeBytes = MbusHelper.ManufacturerCodeToBytes(ManufacturerCode);
                ms.Write(manufacturerCodeBytes, 0, manufacturerCodeBytes.Length);
            }
            else
            {
                // A null or empty code is written as the 0xFF 0xFF wildcard pair, which keeps the
                // code field two bytes wide.
                ms.Write(MANUFACTURER_WILDCARD, 0, MANUFACTURER_WILDCARD.Length);
            }

            if (DeviceType != null)
            {
                ms.WriteByte((byte)DeviceType);
            }

            if (Version != null)
            {
                ms.WriteByte((byte)Version);
            }

            if (FilterSuppression != null)
            {
                ms.WriteByte((byte)FilterSuppression);
            }

            return ms.ToArray();
        }

        #endregion
        #region Equals overrides

        public bool Equals(EnapiManufacturerToRoute other)
        {
            if (other == null)
            {
                return false;
            }

            // Equality uses only Index and ManufacturerCode. DeviceType, Version and
            // FilterSuppression are not compared, so entries differing only in those are equal.
            if (Index != other.Index)
            {
                return false;
            }

            // String.Equals here is ordinal and case-sensitive, and two null codes count as equal.
            if (!String.Equals(ManufacturerCode, other.ManufacturerCode))
            {
                return false;
            }

            return true;
        }

        #endregion
    }
}
