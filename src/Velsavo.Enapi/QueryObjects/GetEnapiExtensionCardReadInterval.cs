/*
 * Reads the extension card read interval as a four-byte unsigned value.
 * SetEnapiExtensionCardReadInterval sends the same four bytes and reuses this parser for the
 * reply.
 */
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using log4net;

namespace Velsavo.Enapi.QueryObjects
{
    internal class GetEnapiExtensionCardReadInterval : AbstractEnapiQueryObject
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(GetEnapiExtensionCardReadInterval));

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_GET_EXTENSIONCARD_READ_INTERVAL));

            return request.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            // The trailing 4 is the number of data bytes this parser consumes, starting at
            // dataIndex.
            var dataTotalLength = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_GET_EXTENSIONCARD_READ_INTERVAL), out dataIndex, 4);

            // The set side writes with ByteHelper.UnsignedIntToBytes, so these two helpers
            // together fix the byte order on the wire.
            Interval = ByteHelper.BytesToUnsignedInt(dataBytes, dataIndex);

            return dataTotalLength;
        }

        public uint Interval { get; protected set; }
    }
}
