/*
 * Reads the antenna gain setting from the device. The request is a payload-free antenna gain
 * command. The reply must be the same command with at least one payload byte, and that first byte
 * is stored as the gain.
 */
using System;
using System.IO;
using log4net;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Class responsible for querying enAPI device for antenna gain
    /// </summary>
    internal class GetEnapiAntennaGain : AbstractEnapiQueryObject
    {
		/// <summary>
		/// Antenna gain attenuation in dB
		/// </summary>
		public byte AntennaGain { get; protected set; }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var memoryStreamRequest = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_ANTENNA_GAIN,0));
            return memoryStreamRequest.ToArray();
        }

		internal override UInt32 ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
			UInt32 payloadOffset;
			var bytesProcessed = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_ANTENNA_GAIN, 0), out payloadOffset, minPayloadLength: 1);
			
			// The minimum payload length of 1 passed above ensures this byte is present in the
			// reply.
			AntennaGain = dataBytes[payloadOffset];
			return bytesProcessed;
        }
    }
}
