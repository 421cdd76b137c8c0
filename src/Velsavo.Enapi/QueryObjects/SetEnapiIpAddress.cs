/*
 * Converts the address string to bytes with ByteHelper.IpAddressToBytes and sends the first four.
 * The inherited parser then reads the device's address back into Address.
 */
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using System.IO;

namespace Velsavo.Enapi.QueryObjects
{
    internal class SetEnapiIpAddress : GetEnapiIpAddress
    {
        internal SetEnapiIpAddress(string address)
        {
            Address = address;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable2Command.ENAPI_SET_IP_ADDRESS, 4));
            var addressBytes = ByteHelper.IpAddressToBytes(Address);
            // Exactly four bytes are written, matching the length declared in the header.
            request.Write(addressBytes, 0, 4);

            return request.ToArray();
        }
    }
}
