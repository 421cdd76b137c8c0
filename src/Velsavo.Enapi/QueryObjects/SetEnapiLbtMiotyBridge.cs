/*
 * Sends the LbtMiotyBridge value as one byte. The inherited parser keeps only the low two bits of
 * the reply byte when it stores the value back.
 */
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    internal class SetEnapiLbtMiotyBridge : GetEnapiLbtMiotyBridge
    {
        internal SetEnapiLbtMiotyBridge(EnapiLbtMiotyBridge lbtMiotyBridge)
        {
            LbtMiotyBridge = lbtMiotyBridge;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_SET_LBT_MIOTY_BRIDGE, 1));
            request.WriteByte((byte)LbtMiotyBridge);

            return request.ToArray();
        }
    }
}
