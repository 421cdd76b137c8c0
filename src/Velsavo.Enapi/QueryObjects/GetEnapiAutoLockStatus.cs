using System;
using System.Collections.Generic;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Class responsible for getting enAPI device AutoLock status
    /// </summary>
    internal class GetEnapiAutoLockStatus : AbstractEnapiQueryObject
    {
        public EnapiAutoLockStatus AutoLockStatus { get; protected set; }

		/// <summary>
		/// Class constructor
		/// </summary>
		public GetEnapiAutoLockStatus()
		{
		}

        /// <summary>
        /// Returns the enAPI command bytes for get AutoLock status command
        /// </summary>
        /// <returns cref="byte[]">Array of bytes containing enAPI command ready to be sent to enAPI module</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var memoryStreamRequest = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_AUTOLOCK, 0));
            return memoryStreamRequest.ToArray();
        }

        internal override UInt32 ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
			UInt32 payloadOffset, payloadLength;
			// At least one payload byte is required. The second byte, holding the access groups,
			// is optional and is read only when the device sends it.
			var bytesProcessed = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_AUTOLOCK, 0), out payloadOffset, out payloadLength, minPayloadLength: 1);
			AutoLockStatus = new EnapiAutoLockStatus 
            {
                AutoLock = (EnapiAutoLock)(dataBytes[payloadOffset] & 0x3)
			};

			if(payloadLength > 1)
			{
                var accessGroups = dataBytes[payloadOffset+1];
                // A zero group byte leaves AccessGroups unset.
                if(accessGroups > 0)
                {
                    var groups = new List<byte>();
                    // Only bits 0 to 2 are tested, and they map to groups 1 to 3. For example,
                    // 0x05 gives groups 1 and 3, and higher bits are ignored.
                    for (int bit = 0; bit < 3; bit++)
                    {
                        if ((accessGroups & (1 << bit)) != 0)
                        {
                            groups.Add(Convert.ToByte(bit + 1));
                        }
                    }
                    // If only bits above bit 2 are set, this stores an empty array rather than
                    // leaving the property unset.
                    AutoLockStatus.AccessGroups = groups.ToArray();
                }

            }

            return bytesProcessed;
        }
    }
}
