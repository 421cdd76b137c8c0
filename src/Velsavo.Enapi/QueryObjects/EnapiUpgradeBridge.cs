/*
 * Builds the request that tells the bridge to upgrade its firmware from a URL, and interprets the
 * reply. The request carries the hardware model, the hardware version, a two-byte firmware version
 * and the trimmed URL as zero-terminated UTF-8. The reply is accepted only when it is the
 * upgrade-started command; a version reply or any other command raises an exception.
 */
using System;
using System.Linq;
using System.Text;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using Velsavo.Mbus.Models;

namespace Velsavo.Enapi.QueryObjects
{
  internal class EnapiUpgradeBridge : AbstractEnapiQueryObject
  {
    /// <summary>
    /// Upgrade parameters given at construction and read only when the request is generated.
    /// </summary>
    private EnapiMcuUpgradeParams parameters;

    public EnapiUpgradeBridge(EnapiMcuUpgradeParams parameters)
    {
      this.parameters = parameters;
    }

    /***********************************************************************************************************************************************************************
     * GENERATE REQUEST
     ***********************************************************************************************************************************************************************/
    internal override byte[] GenerateRequest(EnapiVersion version)
    {
      // The URL is trimmed, and a zero byte is appended to mark its end in the request.
      string zeroFirmwareUrl = parameters.FirmwareUrl.Trim() + '\x0';
      byte[] fwUrlBytes = Encoding.UTF8.GetBytes(zeroFirmwareUrl);
      // The data length is the URL bytes plus 4 for the model byte, the version byte and the
      // two-byte firmware version. For example, the URL "ab" becomes 3 bytes with its terminator,
      // so datalen is 7.
      UInt32 datalen = Convert.ToUInt32(fwUrlBytes.Length) + 4;
      var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_UPGRADE_BRIDGE, datalen));
      request.WriteByte(parameters.HardwareModel);
      request.WriteByte(parameters.HardwareVersion);
      request.Write(ByteHelper.UnsignedShortToBytes(parameters.FirmwareVersion), 0, 2);
      request.Write(fwUrlBytes, 0, fwUrlBytes.Count());
      return request.ToArray();
    }

    /***********************************************************************************************************************************************************************
    * PROCESS RESPONSE
    ***********************************************************************************************************************************************************************/
    internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
    {
      uint commandBytesIndex;
      uint commandDataBytesTotalLength;
      // This overload accepts any response command and reports which one arrived, so the switch
      // below can tell success from refusal.
      var responseLength = ValidateResponseData(dataBytes, dataBytesOffset, out EnapiCommand responseCommand, out commandBytesIndex, out commandDataBytesTotalLength);

      var responseCommandAsCommand = responseCommand.TryGetCommandByteAsEnum<EnapiBaseCommand>();

      if (responseCommandAsCommand.HasValue)
      {
        switch (responseCommandAsCommand)
        {
          case EnapiBaseCommand.ENAPI_UPGRADE_BRIDGE_STARTED:
            break;
          case EnapiBaseCommand.ENAPI_VERSION:
            // A plain version reply is treated as the firmware already being installed; it is
            // parsed in the short form to name that version in the exception.
            var currentVersion = new EnapiVersion(false, dataBytes, commandBytesIndex);
            throw new Exception("Version " + currentVersion + " is already installed");
          default:
            throw new Exception("Unexpected response: " + responseCommandAsCommand);
        }
      }
      else
      {
        throw new Exception(string.Format("Invalid UPGRADE_BRIDGE response command: {0}", responseCommand));
      }
      return responseLength;
    }
  }
}
