/*
 * Reads the internal suppression timer setting as a single enum byte. The request has no data, and
 * the reply must carry the same command. Its first data byte is cast to
 * EnapiInternalSuppressionTimer and stored in SuppressionTimer, which
 * SetEnapiInternalSuppressionTimer also presets before writing.
 */
using System.IO;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
  /***********************************************************************************************************************************************************************
   * QUERY: READ CONFIGURATION: INTERNAL SUPPRESSION TIMER
   ***********************************************************************************************************************************************************************/
  internal class GetEnapiInternalSuppressionTimer : AbstractEnapiQueryObject
  {
    /// <summary>
    /// The protected setter lets the set query preset the value it sends; after a response, the
    /// property holds the device's value.
    /// </summary>
    public EnapiInternalSuppressionTimer SuppressionTimer { get; protected set; }

    /***********************************************************************************************************************************************************************
     * GENERATE REQUEST
     ***********************************************************************************************************************************************************************/
    internal override byte[] GenerateRequest(EnapiVersion version)
    {
      return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_INTERNAL_SUPPRESSION_TIMER, 0)).ToArray();
    }

    /***********************************************************************************************************************************************************************
     * PROCESS RESPONSE
     ***********************************************************************************************************************************************************************/
    internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
    {
      var expectedResponseCommand = EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_INTERNAL_SUPPRESSION_TIMER, 0);
      uint commandBytesIndex;
      // Passes 1 as the length argument because only one data byte is read.
      var responseLength = ValidateResponseData(dataBytes, dataBytesOffset, expectedResponseCommand, out commandBytesIndex, 1);
      // The cast accepts any byte, so a value with no named member is kept as a bare number.
      SuppressionTimer = (EnapiInternalSuppressionTimer)dataBytes[commandBytesIndex];
      return responseLength;
    }
  }
}
