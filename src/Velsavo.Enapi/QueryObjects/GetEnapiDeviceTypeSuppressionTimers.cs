using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Enapi.Resources;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Query class for query commands in ENAPI_TABLE_C002 that shall read used slots.
    /// 
    /// Sends in ByteArray representing Request table 2004 - Device Type Suppression Timer used slots read
    /// Recieves in the ByteArray respons: Device Type Suppression Timer Used Slots
    /// 
    /// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
    /// 
    /// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C002
    /// </summary>
    internal class GetEnapiDeviceTypeSuppressionTimerUsedSlots : AbstractEnapiQueryObject
    {
        /// <summary>
        /// The number of used suppression timers
        /// </summary>
        public uint NbrOfUsedSlots { get; protected set; }

        /// <summary>
        /// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
        /// </summary>
        /// <param name="version"></param>
        /// <returns>enapi-datagram to send to Enapi-device</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // No payload follows the command header.
            return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_USED_DEVICE_TYPE_SUPPRESSION_TIMER_SLOTS)).ToArray();
        }

        /// <summary>
        /// Generates the number of used device type suppression timer slots from enapi-response.
        /// </summary>
        /// <param name="version">enapi-version used in Enapi-device to which request was sent</param>
        /// <param name="dataBytes">response bytes recived from <see cref="Enapi"/>-device</param>
        /// <param name="dataBytesOffset">index pointing to response data section in response bytes (ignoring data before this dataBytesOffset)</param>
        /// <exception cref="Exception">if the input data is not in correct format</exception>
        /// <returns>how many bytes was processed from input</returns>
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint beginOfPayloadOffset;
            // At least one payload byte is required.
            uint responseLength = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_USED_DEVICE_TYPE_SUPPRESSION_TIMER_SLOTS), out beginOfPayloadOffset, 1);

            // Only the first payload byte is read, so the count is always in the range 0 to 255.
            this.NbrOfUsedSlots = Convert.ToUInt32(dataBytes[beginOfPayloadOffset]);
            return responseLength;
        }
    }

    /// <summary>
    /// Base query class for query commands in ENAPI_TABLE_C002 that shall be extended.
    ///
    /// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C002
    /// </summary>
    internal abstract class AbstractEnapiDeviceTypeSuppressionTimerQuery : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Constructor of <see cref="AbstractEnapiDeviceTypeSuppressionTimerQuery"/> when using the Query/Response
        /// pattern and expecting a response back.
        /// </summary>
        /// <param name="subcommand">ENAPI subcommand of type <see cref="EnapiDeviceTypeSuppressionTimerSubcommand"/></param>
        /// <param name="deviceTypeSuppressionTimer">request <see cref="EnapiDeviceTypeSuppressionTimer"/></param>
        internal AbstractEnapiDeviceTypeSuppressionTimerQuery(EnapiDeviceTypeSuppressionTimerSubcommand subcommand, EnapiDeviceTypeSuppressionTimer deviceTypeSuppressionTimer = null)
        {
            // The timer may be null. In that case the request carries only the subcommand byte.
            this.Subcommand = subcommand;
            this.DeviceTypeSuppressionTimer = deviceTypeSuppressionTimer;
        }

        /// <summary>
        /// The <see cref="EnapiDeviceTypeSuppressionTimerSubcommand"/> that will affect the Enapi-Device
        /// </summary>
        public EnapiDeviceTypeSuppressionTimerSubcommand Subcommand { get; protected set; }

        /// <summary>
        /// Request <see cref="EnapiDeviceTypeSuppressionTimer"/>
        /// </summary>
        public EnapiDeviceTypeSuppressionTimer DeviceTypeSuppressionTimer { get; protected set; }

        /// <summary>
        /// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
        /// </summary>
        /// <param name="version"></param>
        /// <returns>enapi-datagram to send to Enapi-device</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The timer is serialised once, so the same bytes supply both the declared length and
            // the written content.
            byte[] deviceTypeSuppressionTimerBytes = null;
            if (this.DeviceTypeSuppressionTimer != null)
            {
                deviceTypeSuppressionTimerBytes = this.DeviceTypeSuppressionTimer.ToBytes();
            }

            // The payload is 1 subcommand byte plus the timer bytes. For example, a 5-byte timer
            // gives a declared length of 6.
            uint payloadLength = 0;
            payloadLength += 1; // Size of subcommand

            if (deviceTypeSuppressionTimerBytes != null)
            {
                payloadLength += (uint)deviceTypeSuppressionTimerBytes.Length;
            }

            // The header length must equal the bytes written after it. The subcommand goes first,
            // then the timer bytes, in that order.
            var stream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_DEVICE_TYPE_SUPPRESSION_TIMER, payloadLength));
            stream.WriteByte((byte)this.Subcommand);

            if (deviceTypeSuppressionTimerBytes != null)
            {
                stream.Write(deviceTypeSuppressionTimerBytes, 0, deviceTypeSuppressionTimerBytes.Length);
            }

            return stream.ToArray();
        }

        /// <summary>
        /// Generates <seealso cref="EnapiDeviceTypeSuppressionTimer"/>s from enapi-response.
        /// </summary>
        /// <param name="version">enapi-version used in Enapi-device to which request was sent</param>
        /// <param name="dataBytes">response bytes recived from <see cref="Enapi"/>-device</param>
        /// <param name="dataBytesOffset">index pointing to response data section in response bytes (ignoring data before this dataBytesOffset)</param>
        /// <exception cref="Exception">if the input data is not in correct format</exception>
        /// <returns>how many bytes was processed from input</returns>
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint beginOfPayloadOffset, payloadLength;
            // At least 3 payload bytes are required, and the whole payload length goes to the
            // parser. After this call the property holds the device's data, not the request's.
            uint responseLength = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_DEVICE_TYPE_SUPPRESSION_TIMER), out beginOfPayloadOffset, out payloadLength, 3);

            this.DeviceTypeSuppressionTimer = EnapiDeviceTypeSuppressionTimer.CreateFromBytes(dataBytes, beginOfPayloadOffset, payloadLength);
            return responseLength;
        }
    }
}
