/*
 * Sends the ADD subcommand for a device-type suppression timer through the shared base query, then
 * checks the device's reply against what was asked for. The base class handles the exchange, and
 * this override inspects DeviceTypeSuppressionTimer only after that step has run.
 */
using System;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using Velsavo.Mbus.Models;

namespace Velsavo.Enapi.QueryObjects
{
  internal class AddEnapiDeviceTypeSuppressionTimer : AbstractEnapiDeviceTypeSuppressionTimerQuery
  {
    /// <summary>
    /// Kept separately from DeviceTypeSuppressionTimer so the reply, read through that property
    /// after base processing, can be compared with what was requested.
    /// </summary>
    private EnapiDeviceTypeSuppressionTimer RequestedDeviceTypeSuppressionTimer { get; set; }

    internal AddEnapiDeviceTypeSuppressionTimer(EnapiDeviceTypeSuppressionTimer deviceTypeSuppressionTimer)
      : base(EnapiDeviceTypeSuppressionTimerSubcommand.ADD, deviceTypeSuppressionTimer)
    {
      RequestedDeviceTypeSuppressionTimer = deviceTypeSuppressionTimer;
    }

    /***********************************************************************************************************************************************************************
     * PROCESS RESPONSE
     ***********************************************************************************************************************************************************************/
    internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
    {
      var bytesProcessed = base.ProcessResponse(version, dataBytes, dataBytesOffset);

      // Checked after base processing because it inspects the parsed reply; an unused slot index
      // means the device did not store the timer.
      if (DeviceTypeSuppressionTimer.SlotIndex == EnapiDeviceTypeSuppressionTimer.SLOT_INDEX_UNUSED)
      {
        throw new Exception(Resources.Enapi.FailedAddingDeviceTypeSuppressionTimer);
      }

      // A different device type means the reply describes another timer than the one requested.
      if (RequestedDeviceTypeSuppressionTimer.DeviceType != DeviceTypeSuppressionTimer.DeviceType)
      {
        throw new Exception(Resources.Enapi.UnexpectedDeviceTypeInResponse);
      }

      return bytesProcessed;
    }
  }
}
