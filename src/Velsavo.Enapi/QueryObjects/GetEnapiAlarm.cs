using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Class responsible for getting enAPI device alarm flags
    /// </summary>
    internal class GetEnapiAlarm : AbstractEnapiQueryObject
    {
		public UInt16 Request { get; protected set; }
		public UInt16 Flags { get; protected set; }

		/// <summary>
		/// Class constructor requiring alarm request flags
		/// </summary>
		internal GetEnapiAlarm(UInt16 request)
		{
            Request = request;
		}

        /// <summary>
        /// Returns the enAPI command bytes for requested command to get alarm flags
        /// </summary>
        /// <returns cref="byte[]">Array of bytes containing enAPI command ready to be sent to enAPI module</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The declared payload length of 2 matches the two flag bytes written next. The
            // byte-order flag passed to the helper is the same one used when Flags is read back.
            var memoryStreamRequest = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_GET_ALARM, 2));
            // append requested flags
            memoryStreamRequest.Write(ByteHelper.UnsignedShortToBytes(Request, true), 0, 2);
            return memoryStreamRequest.ToArray();
        }

        internal override UInt32 ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
			UInt32 payloadOffset;
			var bytesProcessed = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_GET_ALARM, 0), out payloadOffset, minPayloadLength: 2);
			// Only the first two payload bytes are read as the flag word, with the same byte-order
			// flag as the request.
			Flags = ByteHelper.BytesToUnsignedShort(dataBytes, payloadOffset, true);
            return bytesProcessed;
        }
    }
}
