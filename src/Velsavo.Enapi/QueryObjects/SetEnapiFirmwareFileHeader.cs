/*
 * Sends a firmware header made of hardware model, hardware version and firmware version. It throws
 * EnapiOperationFailedException if the device's reply byte is 0x00. The header is kept private and
 * is only read while the request is built.
 */
using Velsavo.Enapi.Exceptions;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;

namespace Velsavo.Enapi.QueryObjects
{
    internal class SetEnapiFirmwareFileHeader : AbstractEnapiQueryObject
    {
        internal SetEnapiFirmwareFileHeader(EnapiUpgradeLocalFileHeader firmwareFileHeader)
        {
            FirmwareFileHeader = firmwareFileHeader;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The declared length of 4 is one byte for the model, one for the hardware version and
            // two for the firmware version; adding a field means changing this number.
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SET_FW_HEADER, 4));
            request.WriteByte(FirmwareFileHeader.HardwareModel);
            request.WriteByte(FirmwareFileHeader.HardwareVersion);
            var firmwareVersionBytes = ByteHelper.UnsignedShortToBytes(FirmwareFileHeader.FirmwareVersion);
            request.Write(firmwareVersionBytes, 0, firmwareVersionBytes.Length);

            return request.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            // The reply is matched against ENAPI_GET_FW_HEADER, not the SET code that was sent.
            var dataTotalLength = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_FW_HEADER), out dataIndex, 1);

            var successfullySetleFileHeader = dataBytes[dataIndex];

            // Any non-zero byte counts as accepted.
            if (successfullySetleFileHeader == 0x00)
            {
                throw new EnapiOperationFailedException(RequestedCommand, "Failed to set firmware file header!");
            }

            return dataTotalLength;
        }

        private EnapiUpgradeLocalFileHeader FirmwareFileHeader { get; set; }
    }
}
