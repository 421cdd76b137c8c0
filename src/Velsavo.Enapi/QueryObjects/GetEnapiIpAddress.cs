/*
 * Reads the device IP address from four reply bytes and stores it as the string that
 * ByteHelper.BytesToIpAddress produces. SetEnapiIpAddress turns such a string back into four bytes
 * and reuses this parser.
 */
using Velsavo.Enapi.Models;
using Velsavo.Helpers;

namespace Velsavo.Enapi.QueryObjects
{
    internal class GetEnapiIpAddress : AbstractEnapiQueryObject
    {
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable2Command.ENAPI_GET_IP_ADDRESS));

            return request.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            // Four data bytes are read, starting at dataIndex.
            var dataTotalLength = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable2Command.ENAPI_GET_IP_ADDRESS), out dataIndex, 4);

            Address = ByteHelper.BytesToIpAddress(dataBytes, dataIndex);

            return dataTotalLength;
        }

        public string Address { get; protected set; }
    }
}
