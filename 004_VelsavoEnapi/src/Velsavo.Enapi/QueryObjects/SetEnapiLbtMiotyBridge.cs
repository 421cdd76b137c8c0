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
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable1Command.SetEnapiLbtMiotyBridge, 1));
            request.WriteByte((byte)LbtMiotyBridge);

            return request.ToArray();
        }
    }
}
