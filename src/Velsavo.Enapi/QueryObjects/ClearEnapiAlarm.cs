using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Class responsible for clearing enAPI device alarm flags
    /// </summary>
    internal class ClearEnapiAlarm : AbstractEnapiQueryObject
    {
        public UInt16 Flags { get; protected set; }

        /// <summary>
        /// Class constructor handling alarm flags to clear
        /// </summary>
        internal ClearEnapiAlarm(UInt16 flags)
        {
            Flags = flags;
        }

        /// <summary>
        /// Returns the enAPI command bytes for requested command to clear alarm flags
        /// </summary>
        /// <returns cref="byte[]">Array of bytes containing enAPI command ready to be sent to enAPI module</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // Payload length is fixed at 2 because Flags is always written as one unsigned short.
            var memoryStreamRequest = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_CLEAR_ALARM, 2));
            // append flags to clear
            memoryStreamRequest.Write(ByteHelper.UnsignedShortToBytes(Flags, true), 0, 2);
            return memoryStreamRequest.ToArray();
        }

        internal override UInt32 ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            // Success is a reply with the same command and an empty payload. Nothing is read back.
            return ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_CLEAR_ALARM, 0));

        }
    }
}
