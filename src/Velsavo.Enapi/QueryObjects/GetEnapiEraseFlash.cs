/*
 * Queries the erase-flash status and throws when the reply byte is non-zero. SetEnapiEraseFlash
 * reuses this check for its own reply.
 */
using Velsavo.Enapi.Models;
using System;

namespace Velsavo.Enapi.QueryObjects
{
    internal class GetEnapiEraseFlash : AbstractEnapiQueryObject
    {
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_ERASE_FLASH));

            return request.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            var dataTotalLength = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_ERASE_FLASH), out dataIndex, 1);

            var eraseFlash = dataBytes[dataIndex];

            if (eraseFlash != 0)
            {
                // The byte is shown as two hex digits followed by "h", so 0x1A appears as "1Ah".
                throw new Exception(string.Format(Resources.Enapi.EraseFlashFailed, eraseFlash.ToString("X2") + "h"));
            }

            return dataTotalLength;
        }

        /// <summary>
        /// ProcessResponse leaves this unset; only SetEnapiEraseFlash's constructor assigns it.
        /// </summary>
        public EnapiEraseFlash EraseFlash { get; protected set; }
    }
}
