/*
 * Reads the device's encryption mode from the first data byte of the reply to an empty
 * ENAPI_ENCRYPTION request. SetEnapiEncryptionMode reuses this parsing for its own reply.
 */
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    internal class GetEnapiEncryptionMode : AbstractEnapiQueryObject
    {
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_ENCRYPTION));

            return request.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            var dataTotalLength = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_ENCRYPTION), out dataIndex, 1);

            // Only the low two bits are kept, so 0x05 becomes 1, and the cast does not check that
            // the result is a defined member.
            Mode = (EnapiEncryptionMode)(dataBytes[dataIndex] & 0x03);

            return dataTotalLength;
        }

        public EnapiEncryptionMode Mode { get; protected set; }
    }
}
