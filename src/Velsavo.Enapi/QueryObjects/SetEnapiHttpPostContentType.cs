/*
 * Sends a content type as one byte. The inherited parser masks the reply byte with 0x03 and stores
 * the result back into Type.
 */
using Velsavo.Enapi.Models;
using System;

namespace Velsavo.Enapi.QueryObjects
{
    internal class SetEnapiHttpPostContentType : GetEnapiHttpPostContentType
    {
        internal SetEnapiHttpPostContentType(EnapiHttpPostContentType type)
        {
            Type = type;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SET_HTTP_POST_CONTENT_TYPE, 1));
            // The enum value goes out unmasked.
            request.WriteByte((byte)Type);

            return request.ToArray();
        }
    }
}
