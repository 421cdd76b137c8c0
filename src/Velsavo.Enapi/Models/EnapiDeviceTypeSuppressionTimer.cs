using Velsavo.Enapi.Resources;
using Velsavo.Mbus.Models;
using System;
using System.IO;

namespace Velsavo.Enapi.Models
{
    /// <summary>
    /// Represents a suppression timer slot.
    /// </summary>
    public class EnapiDeviceTypeSuppressionTimer
    {
        /// <summary>
        /// The value to flag a unused slot
        /// </summary>
        public static readonly byte SLOT_INDEX_UNUSED = 0xFF;

        /// <summary>
        /// The value to flag a unused slot
        /// </summary>
        public static readonly byte DEVICE_TYPE_UNUSED = 0xFF;

        /// <summary>
        /// The value to flag a unused slot
        /// </summary>
        public static readonly byte SUPRESSION_TIMER_INDEX_UNUSED = 0xFF;

        /// <summary>
        /// Gets or sets the slot that the modem holds a suppression timer.
        /// </summary>
        public byte SlotIndex { get; set; }

        /// <summary>
        /// Gets the device type for the slot.
        /// </summary>
        public MbusDeviceType? DeviceType { get; protected set; }

        /// <summary>
        /// Gets the index in the modem holding the stored suppression timer.
        /// </summary>
        public byte? SuppressionTimerIndex { get; protected set; }

        /// <summary>
        /// Instantiates a new instance of the <see cref="EnapiDeviceTypeSuppressionTimer"/> class.
        /// </summary>
        public EnapiDeviceTypeSuppressionTimer()
            : this(EnapiDeviceTypeSuppressionTimer.SLOT_INDEX_UNUSED)
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="EnapiDeviceTypeSuppressionTimer"/> class.
        /// </summary>
        public EnapiDeviceTypeSuppressionTimer(byte slotIndex)
            : this(slotIndex, null, null)
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="EnapiDeviceTypeSuppressionTimer"/> class.
        /// </summary>
        /// <param name="deviceType">Set this property to set device type filtering.</param>
        public EnapiDeviceTypeSuppressionTimer(MbusDeviceType deviceType, byte suppressionTimerIndex)
            : this(EnapiDeviceTypeSuppressionTimer.SLOT_INDEX_UNUSED, deviceType, suppressionTimerIndex)
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="EnapiDeviceTypeSuppressionTimer"/> class.
        /// </summary>
        public EnapiDeviceTypeSuppressionTimer(byte slotIndex, MbusDeviceType? deviceType, byte? suppressionTimerIndex)
        {
            // The parameterless constructor lands here with SLOT_INDEX_UNUSED and null device type
            // and timer index, which ToBytes writes out as 0xFF, 0xFF, 0xFF.
            SlotIndex = slotIndex;
            DeviceType = deviceType;
            SuppressionTimerIndex = suppressionTimerIndex;
        }

        #region Binary methods

        /// <summary>
        /// Creates an instance of the <see cref="EnapiDeviceTypeSuppressionTimer"/> class from a byte array.
        /// </summary>
        /// <param name="dataBytes">A byte array with the data to be converted.</param>
        /// <param name="dataBytesOffset">The offset in the byte array when the payload starts.</param>
        /// <param name="payloadLength">The length of the payload in bytes.</param>
        /// <returns>An instance of the <see cref="EnapiDeviceTypeSuppressionTimer"/> class.</returns>
        public static EnapiDeviceTypeSuppressionTimer CreateFromBytes(byte[] dataBytes, uint dataBytesOffset,
            uint payloadLength)
        {
            if (dataBytes == null)
            {
                throw new Exception(Resources.Enapi.MissingDataPacket);
            }

            // The int length and uint offset are compared as long, so an offset past the end gives
            // a negative value and always throws, even for a zero payloadLength.
            if (dataBytes.Length - dataBytesOffset < payloadLength)
            {
                throw new Exception(Resources.Enapi.DataPacketTooShort);
            }

            EnapiDeviceTypeSuppressionTimer ret = null;

            // A payload shorter than three bytes returns null rather than throwing, so callers
            // must check for null. Bytes beyond the third are ignored.
            if (payloadLength >= 0x03)
            {
                byte slotIndex = dataBytes[dataBytesOffset + 0];
                MbusDeviceType? deviceType = null;
                byte? suppressionTimerIndex = null;
                // For an unused slot, bytes 1 and 2 are never read, so DeviceType and
                // SuppressionTimerIndex stay null whatever the packet holds.
                if (slotIndex != SLOT_INDEX_UNUSED)
                {
                    deviceType = (MbusDeviceType)dataBytes[dataBytesOffset + 1];
                    suppressionTimerIndex = dataBytes[dataBytesOffset + 2];
                }

                // The initializer overwrites the default SlotIndex. The protected setters are
                // reachable because this code is inside the class.
                ret = new EnapiDeviceTypeSuppressionTimer()
                {
                    SlotIndex = slotIndex,
                    DeviceType = deviceType,
                    SuppressionTimerIndex = suppressionTimerIndex,
                };
            }

            return ret;
        }

        /// <summary>
        /// Transforms this instance to a byte array.
        /// </summary>
        /// <returns>A byte array representing the content of this instance.</returns>
        public byte[] ToBytes()
        {
            MemoryStream ms = new MemoryStream();

            ms.WriteByte(SlotIndex);
            // Null is written as 0xFF, so the output is always three bytes in the layout
            // CreateFromBytes reads. For example, slot 2 with no device type and timer index 5
            // gives { 0x02, 0xFF, 0x05 }.
            ms.WriteByte(DeviceType == null ? DEVICE_TYPE_UNUSED : (byte)DeviceType);
            ms.WriteByte(SuppressionTimerIndex == null ? SUPRESSION_TIMER_INDEX_UNUSED : (byte)SuppressionTimerIndex);


            return ms.ToArray();
        }

        #endregion
    }
}
