/*
 * Sends the listen timer and then the pause timer as two 2-byte values, the order in which
 * GetEnapiListenTimer reads them back.
 */
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using System.IO;

namespace Velsavo.Enapi.QueryObjects
{
    internal class SetEnapiListenTimer : GetEnapiListenTimer
    {
        internal SetEnapiListenTimer(ushort listenTimer, ushort pauseTimer)
        {
            ListenTimer = listenTimer;
            PauseTimer = pauseTimer;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The declared length of 4 equals the two ushorts written below; writing any other
            // count would break that match.
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_LISTEN_TIMER, 4));
            request.Write(ByteHelper.UnsignedShortToBytes(ListenTimer), 0, 2);
            request.Write(ByteHelper.UnsignedShortToBytes(PauseTimer), 0, 2);

            return request.ToArray();
        }
    }
}
