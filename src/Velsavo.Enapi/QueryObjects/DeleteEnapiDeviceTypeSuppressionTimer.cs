/*
 * Deletes one device-type suppression timer by slot index. The request carries a timer built only
 * from that slot, the base class handles the exchange, and this override rejects a reply for any
 * other slot.
 */
using System;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
  internal class DeleteEnapiDeviceTypeSuppressionTimer : AbstractEnapiDeviceTypeSuppressionTimerQuery
  {
    /// <summary>
    /// Kept so the slot in the reply can be checked against it after base processing.
    /// </summary>
    private byte RequestedSlotIndex { get; set; }

    internal DeleteEnapiDeviceTypeSuppressionTimer(byte slotIndex)
      : base(EnapiDeviceTypeSuppressionTimerSubcommand.DELETE, new EnapiDeviceTypeSuppressionTimer(slotIndex))
    {
      RequestedSlotIndex = slotIndex;
    }

    /***********************************************************************************************************************************************************************
     * PROCESS RESPONSE
     ***********************************************************************************************************************************************************************/
    internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
    {
      // The slot check below reads DeviceTypeSuppressionTimer, so it runs only after the base
      // class has processed the reply.
      var bytesProcessed = base.ProcessResponse(version, dataBytes, dataBytesOffset);

      // Verify that the response is the same slot index as requested
      if (DeviceTypeSuppressionTimer.SlotIndex != RequestedSlotIndex)
      {
        throw new Exception(Resources.Enapi.UnexpectedSlotIndexInResponse);
      }

      return bytesProcessed;
    }
  }
}
