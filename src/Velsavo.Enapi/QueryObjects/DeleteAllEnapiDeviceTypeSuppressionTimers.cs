/*
 * Asks the device to remove every device-type suppression timer with the DELETE_ALL subcommand and
 * checks the one-byte status in the reply. Unlike the other timer queries, it parses the reply
 * itself instead of calling the base ProcessResponse.
 */
using System;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
  internal class DeleteAllEnapiDeviceTypeSuppressionTimers : AbstractEnapiDeviceTypeSuppressionTimerQuery
  {
    internal DeleteAllEnapiDeviceTypeSuppressionTimers()
      : base(EnapiDeviceTypeSuppressionTimerSubcommand.DELETE_ALL)
    {
      // EMPTY
    }

    /***********************************************************************************************************************************************************************
     * PROCESS RESPONSE
     ***********************************************************************************************************************************************************************/
    internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
    {
      var responseCommand = EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_DEVICE_TYPE_SUPPRESSION_TIMER, 0);

      uint commandBytesIndex;
      // Validates the reply against the device-type suppression timer command, passing 1 for the
      // single status byte read below.
      var responseLength = ValidateResponseData(dataBytes, dataBytesOffset, responseCommand, out commandBytesIndex, 1);

      // Verify result
      if (dataBytes[commandBytesIndex] != 0) // 0= OK, -1=Fail
      {
        throw new Exception(Resources.Enapi.FailedRemovingAllDeviceTypeSuppressionTimers);
      }

      // No timer remains after a successful delete-all, so the held timer is cleared.
      DeviceTypeSuppressionTimer = null;

      return responseLength;
    }
  }
}
