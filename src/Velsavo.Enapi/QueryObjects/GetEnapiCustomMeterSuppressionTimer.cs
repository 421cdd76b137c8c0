/*
 * Reads the suppression timer set for one specific meter, identified by manufacturer code and
 * identification number. The caller's timer object has its index cleared and is then serialized as
 * the request body. The reply is parsed into a timer object that replaces the one held in
 * CustomMeterSuppressionTimer.
 */
using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;

namespace Velsavo.Enapi.QueryObjects
{
  /***********************************************************************************************************************************************************************
   * QUERY: READ CUSTOM METER SUPPRESSION TIMER
   ***********************************************************************************************************************************************************************/
  internal class GetEnapiCustomMeterSuppressionTimer : AbstractEnapiQueryObject
  {
    /// <summary>
    /// Holds the caller's meter identity before the call and the parsed answer after
    /// ProcessResponse.
    /// </summary>
    public EnapiCustomMeterSuppressionTimer CustomMeterSuppressionTimer { get; protected set; }

    internal GetEnapiCustomMeterSuppressionTimer(EnapiCustomMeterSuppressionTimer customMeterSuppressionTimer)
    {
      CustomMeterSuppressionTimer = customMeterSuppressionTimer;
    }

    /***********************************************************************************************************************************************************************
     * GENERATE REQUEST
     ***********************************************************************************************************************************************************************/
    internal override byte[] GenerateRequest(EnapiVersion version)
    {
      // Both identifiers are required; a null or empty value fails before any bytes are built.
      if(string.IsNullOrEmpty(CustomMeterSuppressionTimer.ManufacturerCode)) { throw new Exception(Resources.Enapi.MissingManufacturerCode); }
      if (string.IsNullOrEmpty(CustomMeterSuppressionTimer.IdentificationNumber)) { throw new Exception(Resources.Enapi.MissingIdentificationNumber); }

      // The index is cleared before serializing, so ToBytes sees no index; this changes the object
      // the caller passed in.
      CustomMeterSuppressionTimer.SuppressionTimerIndex = null;

      // The header's data length is taken from the serialized bytes, so it follows whatever
      // ToBytes produces for this version.
      var commandDataBytes = CustomMeterSuppressionTimer.ToBytes(version);
      var request = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_CUSTOM_METER_SUPPRESSION_TIMER, Convert.ToUInt32(commandDataBytes.Length)));
      request.Write(commandDataBytes, 0, commandDataBytes.Length);
      return request.ToArray();
    }

    /***********************************************************************************************************************************************************************
     * PROCESS RESPONSE
     ***********************************************************************************************************************************************************************/
    internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
    {
      var expectedResponseCommand = EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_CUSTOM_METER_SUPPRESSION_TIMER, 0);
      uint commandBytesIndex, commandDataBytesTotalLength;
      // The reply is validated against the same command, passing 9 as the length argument, and the
      // reported total data length is handed on to the parser.
      var responseLength = ValidateResponseData(dataBytes, dataBytesOffset, expectedResponseCommand, out commandBytesIndex, out commandDataBytesTotalLength, 9);
      // The parsed result replaces the held property; the object passed to the constructor is not
      // updated here.
      CustomMeterSuppressionTimer = EnapiCustomMeterSuppressionTimer.CreateFromBytes(version, dataBytes, commandBytesIndex, commandDataBytesTotalLength);
      return responseLength;
    }
  }
}
