/*
 * Reads the HTTP POST content type from one reply byte. SetEnapiHttpPostContentType writes that
 * byte and reuses this parsing, which replaces Type with the device's value.
 */
using Velsavo.Enapi.Models;
using System;

namespace Velsavo.Enapi.QueryObjects
{
    internal class GetEnapiHttpPostContentType : AbstractEnapiQueryObject
    {
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_HTTP_POST_CONTENT_TYPE));

            return request.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            var dataTotalLength = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_HTTP_POST_CONTENT_TYPE), out dataIndex, 1);

            // Bits above the lowest two are dropped, so 0x07 gives 3, and the result is not
            // checked against the enum's defined members.
            Type = (EnapiHttpPostContentType)(dataBytes[dataIndex] & 0x03);

            return dataTotalLength;
        }

        public EnapiHttpPostContentType Type { get; protected set; }
    }
}
