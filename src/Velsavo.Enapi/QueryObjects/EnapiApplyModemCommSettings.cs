/*
 * Asks the device to apply its modem communication settings. The request carries no payload.
 * ProcessResponse returns the packet's byte count only when base validation finds the matching
 * settings-applied command; a different command or a device error command makes it throw.
 */
using System;
using System.IO;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Class responsible for applying all modem communication settings and re-initialize the configured communication
    /// </summary>
    internal class EnapiApplyModemCommSettings : AbstractEnapiQueryObject
    {
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var memoryStreamRequest = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_APPLY_MODEM_COMM_SETTINGS, 0));
            return memoryStreamRequest.ToArray();
        }

        internal override UInt32 ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            return ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_MODEM_COMM_SETTINGS_APPLIED, 0));
        }
    }
}
