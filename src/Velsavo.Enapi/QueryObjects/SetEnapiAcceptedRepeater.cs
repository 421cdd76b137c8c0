using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Mbus;
namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Class responsible for setting accepted repeater
    /// </summary>
    internal class SetEnapiAcceptedRepeater : GetEnapiAcceptedRepeater
    {
        /// <summary>
		/// Class constructor handling repeater index and repeater identification number
		/// </summary>
		internal SetEnapiAcceptedRepeater(byte index, string repeaterId) : base(index)
        {
            RepeaterId = repeaterId;
        }

		/// <summary>
		/// Returns the enAPI command bytes for requested command to set accepted repeater ID
		/// </summary>
		/// <returns cref="byte[]">Array of bytes containing enAPI command ready to be sent to enAPI module</returns>
		internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The declared length 5 is one index byte plus the identification number bytes, so the
            // frame is consistent only when those come to four bytes.
            var memoryStreamRequest = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_ACCEPT, 5));
            memoryStreamRequest.WriteByte(Index);
            // insert Id
            var repeaterIdBytes = MbusHelper.IdentificationNumberToBytes(RepeaterId);
            memoryStreamRequest.Write(repeaterIdBytes, 0, repeaterIdBytes.Length);
            return memoryStreamRequest.ToArray();
        }
    }
}
