/*
 * Reads whether the duty cycle is ignored from one reply byte under ENAPI_IGNORE_DUTY_CYCLE.
 * SetEnapiIgnoreDutyCycle reuses this parsing for its reply.
 */
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using System;

namespace Velsavo.Enapi.QueryObjects
{
    internal class GetEnapiIgnoreDutyCycle : AbstractEnapiQueryObject
    {
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_IGNORE_DUTY_CYCLE));

            return request.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            var dataTotalLength = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_IGNORE_DUTY_CYCLE), out dataIndex, 1);

            // Any non-zero byte becomes true; only 0x00 becomes false.
            Ignored = Convert.ToBoolean(dataBytes[dataIndex]);

            return dataTotalLength;
        }

        public bool Ignored { get; protected set; }
    }
}
