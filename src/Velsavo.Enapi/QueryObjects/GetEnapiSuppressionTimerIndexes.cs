/*
 * Reads indexed suppression timer durations from the device. The request carries the requested
 * index byte, with 0xFF as the default. The reply echoes that byte and then lists four-byte minute
 * values, which are numbered from the requested index (or from 0 for 0xFF) into
 * SuppressionTimerIndexes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using Velsavo.Mbus.Models;

namespace Velsavo.Enapi.QueryObjects
{
  /***********************************************************************************************************************************************************************
   * QUERY: READ CONFIGURATION: SUPPRESSION TIMERS INDEXED
   ***********************************************************************************************************************************************************************/
  internal class GetEnapiSuppressionTimerIndexes : AbstractEnapiQueryObject
  {
    /// <summary>
    /// 0xFF is the default; in the reply it makes numbering start at 0 instead of at the requested
    /// value.
    /// </summary>
    public byte RequestedIndex { get; set; }
    public EnapiSuppressionTimerIndex[] SuppressionTimerIndexes { get; protected set; }

    public GetEnapiSuppressionTimerIndexes(byte requestedIndex = 0xFF)
    {
      RequestedIndex = requestedIndex;
    }

    /***********************************************************************************************************************************************************************
     * GENERATE REQUEST
     ***********************************************************************************************************************************************************************/
    internal override byte[] GenerateRequest(EnapiVersion version)
    {
      var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SUPPRESSION_TIMER_INDEXES, 1));
      request.WriteByte(RequestedIndex);
      return request.ToArray();
    }

    /***********************************************************************************************************************************************************************
     * PROCESS RESPONSE
     ***********************************************************************************************************************************************************************/
    internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
    {
      var expectedResponseCommand = EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SUPPRESSION_TIMER_INDEXES, 0);
      uint commandBytesIndex;
      uint commandDataBytesTotalLength;
      var responseLength = ValidateResponseData(dataBytes, dataBytesOffset, expectedResponseCommand, out commandBytesIndex, out commandDataBytesTotalLength);

      var responseRequestedIndex = dataBytes[commandBytesIndex];
      
      // The echoed index must match; otherwise the reply answers a different request.
      if(RequestedIndex != responseRequestedIndex)
      {
        throw new Exception(Resources.Enapi.MissingOrInvalidResponseData);
      }

      // Step past the echoed byte so the loop starts at the first minute value.
      commandBytesIndex++;
      commandDataBytesTotalLength -= 1;

      var indexes = new List<EnapiSuppressionTimerIndex>();

      uint suppressionTimerMinutes;
      // With requested index 3, entries are numbered 3, 4 and so on; with 0xFF they start at 0.
      uint indexNumber = (RequestedIndex == 0xFF) ? 0 : (uint)RequestedIndex;
      // Only whole four-byte values are consumed, and fewer than four leftover bytes are ignored.
      // For example, 10 data bytes leave 9 after the echo, giving two entries and one ignored
      // byte.
      while (commandDataBytesTotalLength >= 4)
      {
        suppressionTimerMinutes = ByteHelper.BytesToUnsignedInt(dataBytes, commandBytesIndex);
        var item = new EnapiSuppressionTimerIndex { Index = indexNumber++, SuppressionTimerMinutes = suppressionTimerMinutes };
        indexes.Add(item);

        commandBytesIndex += 4;
        commandDataBytesTotalLength -= 4;
      }

      SuppressionTimerIndexes = indexes.ToArray();

      return responseLength;
    }
  }
}
