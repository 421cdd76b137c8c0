/*
 * Sends a new extension card read interval as four bytes. The inherited parser then replaces
 * Interval with the value found in the reply.
 */
using Velsavo.Enapi.Models;
using Velsavo.Helpers;

namespace Velsavo.Enapi.QueryObjects
{
    internal class SetEnapiExtensionCardReadInterval : GetEnapiExtensionCardReadInterval
    {
        internal SetEnapiExtensionCardReadInterval(uint interval)
        {
            Interval = interval;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The 4 declared here must equal the number of bytes that UnsignedIntToBytes writes
            // below.
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_SET_EXTENSIONCARD_READ_INTERVAL, 4));

            var intervalBytes = ByteHelper.UnsignedIntToBytes(Interval);
            request.Write(intervalBytes, 0, intervalBytes.Length);

            return request.ToArray();
        }
    }
}
