/*
 * Asks the device to apply its ethernet settings. The request is a bare command with an empty
 * payload. The reply is accepted only when base validation finds the separate settings-applied
 * command, so any other answer, including device error commands, ends in an exception.
 */
using System;
using System.IO;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Class responsible for applying all ethernet settings and re-initialize the configured communication
    /// </summary>
    internal class EnapiApplyEthernetSettings : AbstractEnapiQueryObject
    {
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var memoryStreamRequest = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable2Command.ENAPI_APPLY_ETH_SETTINGS, 0));
            return memoryStreamRequest.ToArray();
        }

        internal override UInt32 ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            return ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable2Command.ENAPI_ETH_SETTINGS_APPLIED, 0));
        }
    }
}
