using Velsavo.Enapi.Models;
using System;
using System.IO;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Returns the Enapi device's DHCP mode.
    /// </summary>
    internal class GetEnapiDhcpEnabled : AbstractEnapiQueryObject
    {
        /// <summary>
        /// The DHCP mode.
        /// </summary>
        public bool Enabled { get; protected set; }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // No payload follows the command header.
            return GenerateRequestMemoryStream(EnapiCommand.Create(
                EnapiExtentionTable2Command.ENAPI_GET_DHCP
                )).ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            var headerResponseDataLength = ValidateResponseData(
                dataBytes, dataBytesOffset, EnapiCommand.Create(
                    EnapiExtentionTable2Command.ENAPI_GET_DHCP, 0
                    ), out uint headerIndexOfPayload, 1
                );

            // Only the first payload byte is read. Any nonzero value gives true.
            Enabled = Convert.ToBoolean(dataBytes[headerIndexOfPayload]);

            return headerResponseDataLength;
        }
    }

    /// <summary>
    /// Sets the Enapi device's DHCP mode.
    /// <para>Throws an exception if the command fails.</para>
    /// </summary>
    internal class SetEnapiDhcpEnabled : GetEnapiDhcpEnabled
    {
        /// <summary>
        /// Returns a new <see cref="SetEnapiDhcpEnabled"/> object.
        /// </summary>
        /// <param name="enabled">The DHCP mode to set.</param>
        internal SetEnapiDhcpEnabled(bool enabled)
        {
            Enabled = enabled;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The payload is one byte: 1 when enabled, 0 otherwise. The inherited ProcessResponse
            // expects an ENAPI_GET_DHCP reply and overwrites Enabled with the device's value.
            var requestMemoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(
                EnapiExtentionTable2Command.ENAPI_SET_DHCP, 1
                ));

            requestMemoryStream.WriteByte(Convert.ToByte(Enabled));

            return requestMemoryStream.ToArray();
        }
    }
}
