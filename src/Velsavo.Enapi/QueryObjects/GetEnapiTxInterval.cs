/*
 * Reads and sets the radio transmit interval as a 16-bit value. The get query sends an empty
 * request and reads two reply bytes with ByteHelper. The set query derives from it and writes its
 * value with the matching ByteHelper conversion under the set command. It also reuses the
 * inherited response parsing, which expects the plain TX interval command.
 */
using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;

namespace Velsavo.Enapi.QueryObjects
{
  /***********************************************************************************************************************************************************************
   * QUERY: READ CONFIGURATION: RADIO TX INTERVAL
   ***********************************************************************************************************************************************************************/

  internal class GetEnapiTxInterval : AbstractEnapiQueryObject
  {
    /// <summary>
    /// Set from the reply by ProcessResponse, or from the constructor of the set query.
    /// </summary>
    public ushort TxInterval { get; protected set; }

    /***********************************************************************************************************************************************************************
     * GENERATE REQUEST
     ***********************************************************************************************************************************************************************/
    internal override byte[] GenerateRequest(EnapiVersion version)
    {
      return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_TX_INTERVAL, 0)).ToArray();
    }

    /***********************************************************************************************************************************************************************
     * PROCESS RESPONSE
     ***********************************************************************************************************************************************************************/
    internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
    {
      var expectedResponseCommand = EnapiCommand.Create(EnapiBaseCommand.ENAPI_TX_INTERVAL, 0);
      uint commandBytesIndex;
      // 2 is passed as the length argument for the two interval bytes.
      var responseLength = ValidateResponseData(dataBytes, dataBytesOffset, expectedResponseCommand, out commandBytesIndex, 2);
      // Reading uses ByteHelper's default byte order, and the set request uses the same helper's
      // default, so the two stay consistent.
      TxInterval = ByteHelper.BytesToUnsignedShort(dataBytes, commandBytesIndex);
      return responseLength;
    }
  }

  /***********************************************************************************************************************************************************************
   * QUERY: CONFIGURE RADIO TX INTERVAL
   ***********************************************************************************************************************************************************************/
  internal class SetEnapiTxInterval : GetEnapiTxInterval
  {
    internal SetEnapiTxInterval(UInt16 txInterval)
    {
      // After a set, the inherited ProcessResponse overwrites this with the interval the device
      // reports back.
      TxInterval = txInterval;
    }

    /***********************************************************************************************************************************************************************
     * GENERATE REQUEST
     ***********************************************************************************************************************************************************************/
    internal override byte[] GenerateRequest(EnapiVersion version)
    {
      // Two data bytes follow the header, and a ushort always fits in them, so the value is
      // written without a range check.
      var memoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_TX_INTERVAL, 2));
      memoryStream.Write(ByteHelper.UnsignedShortToBytes(TxInterval), 0, 2);
      return memoryStream.ToArray();
    }
  }
}
