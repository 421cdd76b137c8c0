using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using System.IO;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Returns the Enapi device's current DNS address.
    /// </summary>
    internal class GetEnapiDnsAddress : AbstractEnapiQueryObject
    {
        /// <summary>
        /// The DNS address.
        /// </summary>
        public string Address { get; protected set; }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // No payload follows the command header.
            return GenerateRequestMemoryStream(EnapiCommand.Create(
                EnapiExtentionTable2Command.ENAPI_GET_DNS_ADDRESS
                )).ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            var headerResponseDataLength = ValidateResponseData(
                dataBytes, dataBytesOffset, EnapiCommand.Create(
                    EnapiExtentionTable2Command.ENAPI_GET_DNS_ADDRESS, 0
                    ), out uint headerIndexOfPayload, 4
                );

            // The first 4 payload bytes are converted to the address string.
            Address = ByteHelper.BytesToIpAddress(dataBytes, headerIndexOfPayload);

            return headerResponseDataLength;
        }
    }

    /// <summary>
    /// Sets the Enapi device's DNS address.
    /// <para>Throws an exception if the command fails.</para>
    /// </summary>
    internal class SetEnapiDnsAddress : GetEnapiDnsAddress
    {
        /// <summary>
        /// Returns a new <see cref="SetEnapiDnsAddress"/> object.
        /// </summary>
        /// <param name="address">The DNS address to set.</param>
        internal SetEnapiDnsAddress(string address)
        {
            // The address is not converted here. Conversion happens in GenerateRequest, so a bad
            // string fails only when the request is built.
            Address = address;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The declared length of 4 matches the address bytes written below. The inherited
            // ProcessResponse expects an ENAPI_GET_DNS_ADDRESS reply and overwrites Address with
            // the device's value.
            var memoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(
                EnapiExtentionTable2Command.ENAPI_SET_DNS_ADDRESS, 4
                ));

            var addressBytes = ByteHelper.IpAddressToBytes(Address);

            // Exactly 4 bytes are copied to match the declared length. If the helper returns fewer
            // than 4 bytes, Write throws.
            memoryStream.Write(addressBytes, 0, 4);

            return memoryStream.ToArray();
        }
    }
}
