using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Enapi.Resources;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Class responsible for querying enAPI device append RSSI
    /// </summary>
    internal class GetEnapiAppendRssi : AbstractEnapiQueryObject
    {
		/// <summary>
		/// True if RSSI is appended in each response from enAPI
		/// </summary>
		public bool Append { get; protected set; }

		internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var memoryStreamRequest = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_APPEND_RSSI,0));
            return memoryStreamRequest.ToArray();
        }

        internal override UInt32 ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
			UInt32 payloadOffset;
			// At least one payload byte is required so the flag read below exists; the expected
			// command mirrors the request.
			var bytesProcessed = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_APPEND_RSSI, 0), out payloadOffset, minPayloadLength: 1);
			
			// Any nonzero byte reads as true, zero as false.
			Append = Convert.ToBoolean(dataBytes[payloadOffset]);
			return bytesProcessed;
        }
    }
}
