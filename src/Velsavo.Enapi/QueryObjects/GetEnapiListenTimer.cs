/*
 * Reads two 16-bit timers packed into four reply bytes, the listen timer first and the pause timer
 * second. SetEnapiListenTimer writes them in the same order and reuses this parser.
 */
using Velsavo.Enapi.Models;
using Velsavo.Helpers;

namespace Velsavo.Enapi.QueryObjects
{
    internal class GetEnapiListenTimer : AbstractEnapiQueryObject
    {
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_LISTEN_TIMER));

            return request.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            var dataTotalLength = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_LISTEN_TIMER), out dataIndex, 4);

            // The first two bytes hold ListenTimer and the next two hold PauseTimer. Each is
            // decoded by ByteHelper.BytesToUnsignedShort, so both lie in the range 0 to 65535.
            ListenTimer = ByteHelper.BytesToUnsignedShort(dataBytes, dataIndex);
            PauseTimer = ByteHelper.BytesToUnsignedShort(dataBytes, dataIndex + 2);

            return dataTotalLength;
        }

        public ushort ListenTimer { get; protected set; }

        public ushort PauseTimer { get; protected set; }
    }
}
