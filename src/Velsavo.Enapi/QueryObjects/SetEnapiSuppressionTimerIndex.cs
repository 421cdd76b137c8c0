/*
 * Sets one indexed suppression timer. The request is the index byte followed by the four minute
 * bytes, and the inherited get logic parses the reply, checking the echoed index and refilling
 * SuppressionTimerIndexes.
 */
using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using Velsavo.Mbus.Models;

namespace Velsavo.Enapi.QueryObjects
{
  internal class SetEnapiSuppressionTimerIndex : GetEnapiSuppressionTimerIndexes
  {
    /// <summary>
    /// Convert.ToByte throws for an index above 255, so out-of-range indexes fail at construction.
    /// </summary>
    internal SetEnapiSuppressionTimerIndex(EnapiSuppressionTimerIndex suppressionTimerIndex)
      : base(Convert.ToByte(suppressionTimerIndex.Index))
    {
      SuppressionTimerIndexes = new[] { suppressionTimerIndex };
    }

    internal override byte[] GenerateRequest(EnapiVersion version)
    {
      if (SuppressionTimerIndexes.Length != 1) { throw new Exception(Resources.Enapi.MissingSuppressionTimerIndex); }

      var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SET_SUPPRESSION_TIMER_INDEXES, 5));
      var item = SuppressionTimerIndexes[0];
      request.WriteByte(Convert.ToByte(item.Index));
      var minutesInBytes = ByteHelper.UnsignedIntToBytes(item.SuppressionTimerMinutes);
      request.Write(minutesInBytes, 0, minutesInBytes.Length);
      return request.ToArray();
    }
  }
}
