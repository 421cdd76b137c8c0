using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    // Hardware limitations: Please be advised, after an upgrade is done, the device will reset within 1 second;
    // however, user should wait for the device to startup completely; before that, applying another firmware file might cause damage on the device.
    internal class ApplyEnapiFirmwareFile : AbstractEnapiQueryObject
    {
        internal ApplyEnapiFirmwareFile(EnapiUpgradeLocalFile firmwareFile)
        {
            FirmwareFile = firmwareFile;
        }

        /// <summary>
        /// Only the command code is sent, with no payload.
        /// </summary>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SET_FW_APPLY));

            return request.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint dataIndex;
            // Any reply with the expected command and a one-byte payload counts as success. That
            // byte's value is not read here.
            return ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SET_FW_APPLY), out dataIndex, 1);
        }

        public EnapiUpgradeLocalFile FirmwareFile { get; protected set; }
    }
}
