/*
 * Requests a firmware upgrade of the bridge modem from a URL and interprets the reply. The request
 * body is only the trimmed, zero-terminated UTF-8 URL, with no hardware fields. The reply must be
 * the modem-upgrade-started command; a version reply or any other command raises an exception.
 */
using System;
using System.Linq;
using System.Text;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using Velsavo.Mbus.Models;

namespace Velsavo.Enapi.QueryObjects
{
  internal class EnapiUpgradeBridgeModem : AbstractEnapiQueryObject
  {
    /// <summary>
    /// URL given at construction; it must not be null, since it is trimmed when the request is
    /// built.
    /// </summary>
    private String firmwareUrl;

    public EnapiUpgradeBridgeModem(String firmwareUrl)
    {
      this.firmwareUrl = firmwareUrl;
    }

    /***********************************************************************************************************************************************************************
     * GENERATE REQUEST
     ***********************************************************************************************************************************************************************/
    internal override byte[] GenerateRequest(EnapiVersion version)
    {
      string zeroFirmwareUrl = firmwareUrl.Trim() + '\x0';
      byte[] fwUrlBytes = Encoding.UTF8.GetBytes(zeroFirmwareUrl);
      // The data length is the encoded URL alone, terminator included; for example, "ab" gives 3.
      UInt32 datalen = Convert.ToUInt32(fwUrlBytes.Length);
      var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_UPGRADE_BRIDGE_MODEM, datalen));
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
      // Any response command is accepted here so the switch can sort success, a version reply and
      // everything else.
      var responseLength = ValidateResponseData(dataBytes, dataBytesOffset, out EnapiCommand responseCommand, out commandBytesIndex, out commandDataBytesTotalLength);

      var responseCommandAsCommand = responseCommand.TryGetCommandByteAsEnum<EnapiBaseCommand>();

      if (responseCommandAsCommand.HasValue)
      {
        switch (responseCommandAsCommand)
        {
          case EnapiBaseCommand.ENAPI_UPGRADE_BRIDGE_MODEM_STARTED:
            break;
          case EnapiBaseCommand.ENAPI_VERSION:
            // A short-form version reply is read only to name the installed version in the
            // exception.
            var currentVersion = new EnapiVersion(false, dataBytes, commandBytesIndex);
            throw new Exception("Version " + currentVersion + " is already installed");
          default:
            throw new Exception("Unexpected response: " + responseCommandAsCommand);
        }
      }
      else
      {
        // Reached when the command byte does not map to any known base command.
        throw new Exception(string.Format("Invalid UPGRADE_MODEM response command: {0}", responseCommand));
      }
      return responseLength;
    }
  }
}
