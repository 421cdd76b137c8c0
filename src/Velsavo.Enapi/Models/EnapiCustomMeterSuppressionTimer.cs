using Velsavo.Enapi.Resources;
using Velsavo.Mbus;
using Velsavo.Mbus.Models;
using System;
using System.IO;

namespace Velsavo.Enapi.Models
{
    /// <summary>
    /// Represents a suppression timer for a custom meter (device ID).
    /// </summary>
    public class EnapiCustomMeterSuppressionTimer
    {
        /// <summary>
        /// Gets or sets the manufacturer ID for the meter. Null or empty string defaults to all manufacturer IDs.
        /// </summary>
        public string ManufacturerCode { get; set; }

        /// <summary>
        /// Gets or sets the identification number for the meter. Null or empty string defaults to all id numbers.
        /// </summary>
        public string IdentificationNumber { get; set; }

        /// <summary>
        /// Gets or sets the meter version. If set to null then version will default to all versions.
        /// </summary>
        public byte? Version { get; set; }

        /// <summary>
        /// Gets or sets the M-Bus device type. If set to null then DeviceType will default to all types.
        /// </summary>
        public MbusDeviceType? DeviceType { get; set; }

        /// <summary>
        /// Gets or sets the custom meter timer index (255 = default setting).
        /// </summary>
        public byte? SuppressionTimerIndex { get; set; }

        /// <summary>
        /// Creates an instance of the <see cref="EnapiCustomMeterSuppressionTimer"/> class from a byte array.
        /// </summary>
        /// <param name="version">The version of the protocol.</param>
        /// <param name="dataBytes">A byte array with the data to be converted.</param>
        /// <param name="dataBytesOffset">The offset in the byte array when the payload starts.</param>
        /// <param name="payloadLength">The length of the payload in bytes.</param>
        /// <returns>An instance of the <see cref="EnapiCustomMeterSuppressionTimer"/> class.</returns>
        public static EnapiCustomMeterSuppressionTimer CreateFromBytes(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset, uint payloadLength)
        {
            // Null data and data shorter than offset plus payloadLength are both rejected before
            // any byte is read.
            if (dataBytes == null)
            {
                throw new Exception(Resources.Enapi.MissingDataPacket);
            }

            // int minus uint is evaluated as long, so an offset past the end gives a negative
            // remainder and throws instead of wrapping.
            if (dataBytes.Length - dataBytesOffset < payloadLength)
            {
                throw new Exception(Resources.Enapi.DataPacketTooShort);
            }

            EnapiCustomMeterSuppressionTimer ret = null;

            // Layout: bytes 0..1 manufacturer code, 2..5 identification number, 6 version, 7
            // device type, and optionally 8 the timer index. A payload under 8 bytes returns null.
            if (payloadLength >= 8)
            {
                ret = new EnapiCustomMeterSuppressionTimer
                {
                    ManufacturerCode = MbusHelper.BytesToManufacturerCode(dataBytes, dataBytesOffset + 0), // 0..1
                    IdentificationNumber = MbusHelper.BytesToIdentificationNumber(dataBytes, dataBytesOffset + 2, 4), // 2..5
                    Version = dataBytes[dataBytesOffset + 6], // 6
                    DeviceType = (MbusDeviceType)dataBytes[dataBytesOffset + 7], // 7
                };
            }

            // Since 9 is at least 8, ret is always set when this branch runs.
            if (payloadLength >= 9)
            {
                ret.SuppressionTimerIndex = dataBytes[dataBytesOffset + 8]; // 8
            }
            
            return ret;
        }

        /// <summary>
        /// Written in place of a missing field. Parsing does not map them back, so a wildcard
        /// version or device type reads back as 255, not null.
        /// </summary>
        private static readonly byte[] MANUFACTURER_CODE_ALL = new byte[] { 0xff, 0xff };
        private static readonly byte[] IDENTIFICATION_NUMBER_ALL = new byte[] { 0xff, 0xff, 0xff, 0xff };
        private static readonly byte[] VERSION_WILDCARD = new byte[] { 0xff };
        private static readonly byte[] DEVICE_TYPE_WILDCARD = new byte[] { 0xff };

        /// <summary>
        /// Transforms this instance to a byte array.
        /// </summary>
        /// <param name="version">The ENAPI version for encoding.</param>
        /// <returns>A byte array representing the content of this instance.</returns>
        public byte[] ToBytes(EnapiVersion version)
        {
            MemoryStream ms = new MemoryStream();

            // Null and empty both encode as the all-0xFF wildcard of the same width.
            if (!String.IsNullOrEmpty(ManufacturerCode))
            {
                byte[] manufacturerCodeBytes = MbusHelper.ManufacturerCodeToBytes(ManufacturerCode);
                ms.Write(manufacturerCodeBytes, 0, manufacturerCodeBytes.Length);
            }
            else
            {
                ms.Write(MANUFACTURER_CODE_ALL, 0, MANUFACTURER_CODE_ALL.Length);
            }

            if (!String.IsNullOrEmpty(IdentificationNumber))
            {
                byte[] identificationNumberBytes = MbusHelper.IdentificationNumberToBytes(IdentificationNumber);
                ms.Write(identificationNumberBytes, 0, identificationNumberBytes.Length);
            }
            else
            {
                ms.Write(IDENTIFICATION_NUMBER_ALL, 0, IDENTIFICATION_NUMBER_ALL.Length);
            }

            if (Version != null)
            {
                ms.WriteByte(Version.Value);
            }
            else
            {
                ms.Write(VERSION_WILDCARD, 0, VERSION_WILDCARD.Length);
            }

            if (DeviceType != null)
            {
                ms.WriteByte((byte)DeviceType.Value);
            }
            else
            {
                ms.Write(DEVICE_TYPE_WILDCARD, 0, DEVICE_TYPE_WILDCARD.Length);
            }

            // Omitting this byte produces an 8-byte payload, which decodes with
            // SuppressionTimerIndex left null.
            if (SuppressionTimerIndex != null)
            {
                ms.WriteByte(SuppressionTimerIndex.Value);
            }

            return ms.ToArray();
        }
    }
}
