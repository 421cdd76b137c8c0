/*
 * Asks the device for its firmware version, optionally for a specific processor chosen by index.
 * Without an index the request is empty; with one, it carries eight 0xFF bytes followed by the
 * index. The reply may be either the long or the short version command, and the matching
 * EnapiVersion form is parsed into Version.
 */
using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;

namespace Velsavo.Enapi.QueryObjects
{
  /***********************************************************************************************************************************************************************
   * QUERY: GET VERSION
   ***********************************************************************************************************************************************************************/
  internal class GetEnapiVersion : AbstractEnapiQueryObject
  {
    public EnapiVersion Version { get; protected set; }
    /// <summary>
    /// Null selects the empty request; a value selects the nine-byte form.
    /// </summary>
    private Byte? CpuIndex { get; set; } /* meaning ProcessorTypeIndex */

    public GetEnapiVersion(Byte? cpuIndex = null)
    {
      CpuIndex = cpuIndex;
    }

    /***********************************************************************************************************************************************************************
     * GENERATE REQUEST
     ***********************************************************************************************************************************************************************/
    internal override byte[] GenerateRequest(EnapiVersion version)
    {
      // Assigned on both branches below, so ToArray never sees null.
      MemoryStream request = null;
      if (!CpuIndex.HasValue)
      {
        request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_VERSION, 0));
      }
      else
      {
        // Nine data bytes follow: eight 0xFF filler bytes, then the processor index, so index 2
        // gives FF FF FF FF FF FF FF FF 02.
        request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_VERSION, 9));
        request.WriteByte(0xFF);
        request.WriteByte(0xFF);
        request.WriteByte(0xFF);
        request.WriteByte(0xFF);
        request.WriteByte(0xFF);
        request.WriteByte(0xFF);
        request.WriteByte(0xFF);
        request.WriteByte(0xFF);
        request.WriteByte(CpuIndex.Value);
      }

      return request.ToArray();
    }

    /***********************************************************************************************************************************************************************
     * PROCESS RESPONSE
     ***********************************************************************************************************************************************************************/
    internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
    {
      uint commandBytesIndex;

      uint commandDataBytesTotalLength;
      // This overload does not fix the expected command, because either the long or the short
      // version command is accepted as the answer.
      var responseLength = ValidateResponseData(dataBytes, dataBytesOffset, out EnapiCommand responseCommand, out commandBytesIndex, out commandDataBytesTotalLength);

      var responseCommandAsCommand = responseCommand.TryGetCommandByteAsEnum<EnapiBaseCommand>();

      if (responseCommandAsCommand.HasValue)
      {
        switch (responseCommandAsCommand)
        {
          case EnapiBaseCommand.ENAPI_VERSION_LONG:
            // true selects the long layout for EnapiVersion, and false the short one.
            Version = new EnapiVersion(true, dataBytes, commandBytesIndex);
            break;
          case EnapiBaseCommand.ENAPI_VERSION:
            Version = new EnapiVersion(false, dataBytes, commandBytesIndex);
            break;
          default:
            // A known base command other than the two version replies is rejected.
            throw new Exception(Resources.Enapi.UnexpectedResponseCommand);
        }
      }
      else
      {
        // Reached when the command byte maps to no base command at all.
        throw new Exception(string.Format("Invalid AES KEY response command: {0}", responseCommand));
      }

      return responseLength;
    }
  }
}
