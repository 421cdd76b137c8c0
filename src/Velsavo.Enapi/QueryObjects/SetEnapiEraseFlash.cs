/*
 * Sends one EraseFlash byte under ENAPI_SET_ERASE_FLASH. The inherited parser throws if the
 * device's reply byte is not zero.
 */
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    internal class SetEnapiEraseFlash : GetEnapiEraseFlash
    {
        internal SetEnapiEraseFlash(EnapiEraseFlash eraseFlash)
        {
            EraseFlash = eraseFlash;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SET_ERASE_FLASH, 1));
            request.WriteByte((byte)EraseFlash);

            return request.ToArray();
        }
    }
}
