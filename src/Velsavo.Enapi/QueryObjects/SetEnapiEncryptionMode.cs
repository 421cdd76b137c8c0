/*
 * Sends a new encryption mode as one byte. The reply goes through GetEnapiEncryptionMode's parser,
 * which overwrites Mode with the value the device reports.
 */
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    internal class SetEnapiEncryptionMode : GetEnapiEncryptionMode
    {
        internal SetEnapiEncryptionMode(EnapiEncryptionMode mode)
        {
            Mode = mode;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_ENCRYPTION, 1));
            request.WriteByte((byte)Mode);

            return request.ToArray();
        }
    }
}
