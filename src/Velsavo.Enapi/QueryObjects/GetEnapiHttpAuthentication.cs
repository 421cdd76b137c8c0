/*
 * Reads from one reply byte whether HTTP authentication is on. SetEnapiHttpAuthentication sends
 * the same byte and parses its reply here.
 */
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using System;

namespace Velsavo.Enapi.QueryObjects
{
    internal class GetEnapiHttpAuthentication : AbstractEnapiQueryObject
    {
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_HTTP_AUTHENTICATION));

            return request.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            var dataTotalLength = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_HTTP_AUTHENTICATION), out dataIndex, 1);

            // Convert.ToBoolean turns 0 into false and any other byte into true, so 0x02 also
            // reads as enabled.
            Enabled = Convert.ToBoolean(dataBytes[dataIndex]);

            return dataTotalLength;
        }

        public bool Enabled { get; protected set; }
    }
}
