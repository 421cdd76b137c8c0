using System;
using System.IO;
using log4net;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Class responsible for querying enAPI device for async sync message kill switch information
    /// </summary>
    internal class GetEnapiAsyncSyncSupression : AbstractEnapiQueryObject
    {

		/// <summary>
		/// True, if spreading of async/sync messages is enabled in enAPI
		/// </summary>
		public bool Enabled { get; protected set; }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // This query carries no payload, so the declared length is 0.
            var memoryStreamRequest = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_ASYNC_SYNC_SUPRESSION, 0));
            return memoryStreamRequest.ToArray();
        }

        internal override UInt32 ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
			UInt32 payloadOffset;
			var bytesProcessed = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_ASYNC_SYNC_SUPRESSION, 0), out payloadOffset, minPayloadLength: 1);

			// Only the first payload byte is read. Convert.ToBoolean maps every nonzero byte to
			// true, so any value other than 0 counts as enabled.
			Enabled = Convert.ToBoolean(dataBytes[payloadOffset]);

			return bytesProcessed;
        }
    }
}
