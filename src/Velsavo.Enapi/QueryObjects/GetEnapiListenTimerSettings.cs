/*
 * Reads two single-byte settings under ENAPI_MIN_LISTEN_INTERVAL, the minimum interval and then
 * the maximum value. Both go into one EnapiListenTimerSettings object, the same type that
 * SetEnapiListenTimerSettings sends.
 */
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    internal class GetEnapiListenTimerSettings : AbstractEnapiQueryObject
    {
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_MIN_LISTEN_INTERVAL));

            return request.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            var dataTotalLength = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_MIN_LISTEN_INTERVAL), out dataIndex, 2);

            // Each field is a raw byte from 0 to 255: the first data byte is MinInterval and the
            // second is MaxValue.
            Settings = new EnapiListenTimerSettings()
            {
                MinInterval = dataBytes[dataIndex],
                MaxValue = dataBytes[dataIndex + 1],
            };

            return dataTotalLength;
        }

        public EnapiListenTimerSettings Settings { get; protected set; }
    }
}
