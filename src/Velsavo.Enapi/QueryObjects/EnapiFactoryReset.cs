/*
 * Asks the device for a factory reset and records whether it reports success. The request carries
 * only the command with no data bytes, and a single reply byte decides SuccessfullyReset.
 */
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    internal class EnapiFactoryReset : AbstractEnapiQueryObject
    {
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_FACTORY_RESET));

            return request.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            // The reply is matched against ENAPI_FACTORY_RESET, not the SET code that the request
            // used.
            var dataTotalLength = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_FACTORY_RESET), out dataIndex, 1);

            var successfullyReset = dataBytes[dataIndex];

            // Only 0x01 counts as success; 0x00, 0x02 or any other byte gives false.
            SuccessfullyReset = successfullyReset == 0x01;

            return dataTotalLength;
        }

        public bool SuccessfullyReset { get; protected set; }
    }
}
