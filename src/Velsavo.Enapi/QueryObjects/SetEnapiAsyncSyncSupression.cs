using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Enapi.Resources;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Class responsible for setting kill switch on Velsavo async sync spreaded messages
    /// </summary>
    internal class SetEnapiAsyncSyncSupression : GetEnapiAsyncSyncSupression
    {
		/// <summary>
		/// Class constructor initializing command to be sent with spreading of async sync messages kill switch setting
		/// </summary>
		/// <param name="enabled">True, if spreading of async/sync messages shall be enabled in enAPI</param>
		internal SetEnapiAsyncSyncSupression(bool enabled)
        {
            Enabled = enabled;
        }

        /// <summary>
        /// Returns the enAPI command bytes for requested command to set kill switch on Velsavo async messages
        /// </summary>
        /// <returns cref="byte[]">Array of bytes containing enAPI command ready to be sent to enAPI module</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // This is an extension table 1 command carrying one flag byte: 1 when Enabled is true,
            // 0 otherwise.
            var memoryStreamRequest = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_SET_ASYNC_SYNC_SUPRESSION, 1));
            memoryStreamRequest.WriteByte(Convert.ToByte(Enabled)); 
            return memoryStreamRequest.ToArray();
        }

    }
}
