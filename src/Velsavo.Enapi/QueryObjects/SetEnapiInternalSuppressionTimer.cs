/*
 * Writes the internal suppression timer as one byte under the set command. It reuses the get
 * query's property and its response parsing, which expects the get command's reply.
 */
using System.IO;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
  internal class SetEnapiInternalSuppressionTimer : GetEnapiInternalSuppressionTimer
  {
    internal SetEnapiInternalSuppressionTimer(EnapiInternalSuppressionTimer suppressionTimer)
    {
      SuppressionTimer = suppressionTimer;
    }

    internal override byte[] GenerateRequest(EnapiVersion version)
    {
      var memoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SET_INTERNAL_SUPPRESSION_TIMER, 1));
      memoryStream.WriteByte((byte)SuppressionTimer);
      return memoryStream.ToArray();
    }
  }
}
