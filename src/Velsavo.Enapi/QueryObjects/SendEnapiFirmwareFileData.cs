/*
 * Sends one chunk of a firmware image, at most 180 bytes starting at Offset. NbrOfBytesSent
 * reports how many bytes went out, so a caller can move the offset forward and create the next
 * instance. The device answers with a byte in which 0x00 means it rejected the chunk.
 */
using Velsavo.Enapi.Exceptions;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using System;
using System.IO;

namespace Velsavo.Enapi.QueryObjects
{
    internal class SendEnapiFirmwareFileData : AbstractEnapiQueryObject
    {
        internal SendEnapiFirmwareFileData(EnapiUpgradeLocalFile firmwareFile, uint offset = 0)
        {
            FirmwareFile = firmwareFile;
            Offset = offset;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var data = new MemoryStream();

            var offsetBytes = ByteHelper.UnsignedIntToBytes(Offset);
            data.Write(offsetBytes, 0, offsetBytes.Length);

            // With a 500-byte image, offset 360 leaves 140 bytes, which is below 180, so 140 are
            // sent; offset 0 sends 180. An offset past the end makes this negative, and the
            // conversion to uint then throws.
            long dataLength = FirmwareFile.Data.Length - Offset;
            NbrOfBytesSent = Convert.ToUInt32(Math.Min(MAX_DATA_LENGTH, dataLength));

            // The count fits in one byte because MAX_DATA_LENGTH is 180.
            data.WriteByte(Convert.ToByte(NbrOfBytesSent));

            data.Write(FirmwareFile.Data, Convert.ToInt32(Offset), Convert.ToInt32(NbrOfBytesSent));

            var dataBytes = data.ToArray();
            var totalDataLength = dataBytes.Length;

            // The declared length is 4 offset bytes plus 1 count byte plus the chunk size, so a
            // full chunk gives 185.
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SET_FW_BODY, Convert.ToUInt32(totalDataLength)));
            request.Write(dataBytes, 0, totalDataLength);

            return request.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            var dataTotalLength = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_FW_BODY), out dataIndex, 1);

            var successfullySetFileBody = dataBytes[dataIndex];

            if (successfullySetFileBody == 0x00)
            {
                // Only 0x00 fails; any other byte is accepted.
                throw new EnapiOperationFailedException(RequestedCommand, "Failed to set firmware file body!");
            }

            return dataTotalLength;
        }

        public EnapiUpgradeLocalFile FirmwareFile { get; protected set; }

        public uint Offset { get; protected set; }

        public uint NbrOfBytesSent { get; protected set; }

        private readonly uint MAX_DATA_LENGTH = 180;
    }
}
