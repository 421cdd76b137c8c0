using System;
using System.IO;
using log4net;
using Velsavo.Enapi.Models;
using Velsavo.Mbus;

namespace Velsavo.Enapi.QueryObjects
{
	/// <summary>
	/// Class responsible for querying enAPI device for information about one accepted repeater.
	/// </summary>
	internal class GetEnapiAcceptedRepeater : AbstractEnapiQueryIndexedObject
	{
        private static readonly ILog Logger = LogManager.GetLogger(typeof(GetEnapiAcceptedRepeater));

        /// <summary>
        /// Identification number of repeater
        /// </summary>
        public string RepeaterId { get; protected set; }

		/// <summary>
		/// Class constructor handling repeater index specified in enAPI command
		/// </summary>
		internal GetEnapiAcceptedRepeater(byte index) : base(index) {}
		
        /// <summary>
        /// Returns the enAPI command bytes for requested index
        /// </summary>
        /// <returns cref="byte[]">Array of bytes containing enAPI command ready to be sent to enAPI module</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The request has a one-byte payload, which is the repeater index written next. The
            // length declared here must match the number of bytes appended after the header.
            var memoryStreamRequest = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_STATUS, 1));
            memoryStreamRequest.WriteByte(Index);
            return memoryStreamRequest.ToArray();
        }

		internal override UInt32 ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
			UInt32 payloadOffset;
			// The payload must hold at least 5 bytes: one leading byte, then the 4-byte
			// identification number. The returned count tells the caller how many bytes of
			// dataBytes this response used.
			var bytesProcessed = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_STATUS, 0), out payloadOffset, minPayloadLength: 5);
			// Payload byte 0 is skipped. The identification number is read from payload bytes 1 to
			// 4.
			RepeaterId = MbusHelper.BytesToIdentificationNumber(dataBytes, payloadOffset+1, 4);
            return bytesProcessed;
        }
    }
}
