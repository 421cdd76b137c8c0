/*
 * Writes a suppression timer for one specific meter and reads back how many slots the device
 * changed. The caller's timer must carry a suppression timer index, and ToBytes serializes it as
 * the whole request body. The reply's first data byte becomes NbrOfAffectedSlots.
 */
using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using Velsavo.Mbus.Models;

namespace Velsavo.Enapi.QueryObjects
{
  /***********************************************************************************************************************************************************************
   * QUERY: SET CUSTOM METER SUPPRESSION TIMER
   ***********************************************************************************************************************************************************************/
  internal class SetEnapiCustomMeterSuppressionTimer : AbstractEnapiQueryObject
  {
    public EnapiCustomMeterSuppressionTimer CustomMeterSuppressionTimer { get; private set; }
    /// <summary>
    /// Meaningful only after ProcessResponse; it stays 0 until then.
    /// </summary>
    public uint NbrOfAffectedSlots { get; private set; }

    internal SetEnapiCustomMeterSuppressionTimer(EnapiCustomMeterSuppressionTimer customMeterSuppressionTimer)
    {
      CustomMeterSuppressionTimer = customMeterSuppressionTimer;
    }

    /***********************************************************************************************************************************************************************
     * GENERATE REQUEST
     ***********************************************************************************************************************************************************************/
    internal override byte[] GenerateRequest(EnapiVersion version)
    {
      // The index is required here, whereas the get query clears it before sending; a null index
      // fails before any bytes are built.
      if(!CustomMeterSuppressionTimer.SuppressionTimerIndex.HasValue) { throw new Exception(Resources.Enapi.MissingSuppressionTimerIndex); }

      var valueBytes = CustomMeterSuppressionTimer.ToBytes(version);
      // The header length follows the serialized size, so it tracks whatever ToBytes writes for
      // this version.
      var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SET_CUSTOM_METER_SUPPRESSION_TIMER, Convert.ToUInt32(valueBytes.Length)));
      request.Write(valueBytes, 0, valueBytes.Length);
      return request.ToArray();
    }

    /***********************************************************************************************************************************************************************
     * PROCESS RESPONSE
     ***********************************************************************************************************************************************************************/
    internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
    {
      var expectedResponseCommand = EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SET_CUSTOM_METER_SUPPRESSION_TIMER, 0);
      uint commandBytesIndex;
      // 2 is passed as the length argument for the reply data.
      var responseLength = ValidateResponseData(dataBytes, dataBytesOffset, expectedResponseCommand, out commandBytesIndex, 2);
      // Only the first data byte is read, giving a count between 0 and 255.
      NbrOfAffectedSlots = Convert.ToUInt32(dataBytes[commandBytesIndex]);
      return responseLength;
    }
  }
}
