/*
 * Reads the LbtMiotyBridge setting from one reply byte. SetEnapiLbtMiotyBridge writes a byte under
 * ENAPI_SET_LBT_MIOTY_BRIDGE and has its reply parsed here too.
 */
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    internal class GetEnapiLbtMiotyBridge : AbstractEnapiQueryObject
    {
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_LBT_MIOTY_BRIDGE));

            return request.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            var dataTotalLength = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_LBT_MIOTY_BRIDGE), out dataIndex, 1);

            // Masking with 0x03 keeps values 0 to 3, so 0x04 reads as 0, and the cast does not
            // check for a defined member.
            LbtMiotyBridge = (EnapiLbtMiotyBridge)(dataBytes[dataIndex] & 0x03);

            return dataTotalLength;
        }

        public EnapiLbtMiotyBridge LbtMiotyBridge { get; protected set; }
    }
}
