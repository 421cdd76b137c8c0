using System;
using System.IO;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Class responsible for requesting restart of AutoLock
    /// </summary>
    internal class RestartEnapiAutoLock : GetEnapiAutoLockStatus
    {
		/// <summary>
		/// Associated with access group 1..3; payload length with 1 for access group key 1, 2 for access group key 1 and 2 or 3 for all keys; null for intitialize provisioned key
		/// </summary>
        private byte[] Key;

		/// <summary>
		/// Class constructor handling optional access group 1..3 AutoLock key; null for intitialize provisioned key
		/// </summary>
		internal RestartEnapiAutoLock(byte[] key)
		{
            Key = key;
		}

        /// <summary>
        /// Returns the enAPI command bytes for restart AutoLock command
        /// </summary>
        /// <returns cref="byte[]">Array of bytes containing enAPI command ready to be sent to enAPI module</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A null key gives a zero-length payload. Otherwise the declared length is taken from
            // the key itself, so the length and the written bytes always agree.
            var keyLength = Key != null ? Key.Length : 0;
            var memoryStreamRequest = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_RESTART_AUTOLOCK, Convert.ToUInt32(keyLength)));
            if(keyLength > 0)
            {
                memoryStreamRequest.Write(Key, 0, keyLength);
            }
            return memoryStreamRequest.ToArray();
        }
    }
}
