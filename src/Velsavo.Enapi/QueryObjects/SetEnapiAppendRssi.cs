using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Enapi.Resources;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Class responsible for setting enAPI device append RSSI
    /// </summary>
    internal class SetEnapiAppendRssi : GetEnapiAppendRssi
    {
		/// <summary>
		/// Class constructor initializing disable/enable
		/// </summary>
		internal SetEnapiAppendRssi(bool append) 
		{
			Append = append;
		}

        /// <summary>
        /// Returns the enAPI command bytes for requested command to enable or disable appending RSSI
        /// </summary>
        /// <returns cref="byte[]">Array of bytes containing enAPI command ready to be sent to enAPI module</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var memoryStreamRequest = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_APPEND_RSSI, 1));
            // Convert.ToByte maps true to 1 and false to 0, giving the one byte declared above.
            memoryStreamRequest.WriteByte(Convert.ToByte(Append)); 
            return memoryStreamRequest.ToArray();
        }
    }
}
