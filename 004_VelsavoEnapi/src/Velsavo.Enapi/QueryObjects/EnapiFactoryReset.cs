using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    internal class EnapiFactoryReset : AbstractEnapiQueryObject
    {
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.EnapiFactoryReset));

            return request.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            var dataTotalLength = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.EnapiFactoryResetResponse), out dataIndex, 1);

            var successfullyReset = dataBytes[dataIndex];

            SuccessfullyReset = successfullyReset == 0x01;

            return dataTotalLength;
        }

        public bool SuccessfullyReset { get; protected set; }
    }
}
