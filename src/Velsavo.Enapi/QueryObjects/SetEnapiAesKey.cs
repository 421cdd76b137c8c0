using System;
using System.IO;
using System.Linq;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using Velsavo.Enapi.Resources;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Class responsible for setting enAPI device AES key
    /// </summary>
    internal class SetEnapiAesKey : AbstractEnapiQueryObject
    {
		/// <summary>
		/// A hex string; replaced by the key from the reply when the device answers with
		/// ENAPI_AES_KEY.
		/// </summary>
		public string AesKey { get; protected set; }

		/// <summary>
		/// Class constructor handling AES key as hex string
		/// </summary>
		internal SetEnapiAesKey(string aesKey)
		{
            AesKey = aesKey;
		}

        /// <summary>
        /// Returns the enAPI command bytes for requested command to set new AES Key
        /// </summary>
        /// <returns cref="byte[]">Array of bytes containing enAPI command ready to be sent to enAPI module</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            var memoryStreamRequest = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_AES_KEY, 16));
            var aesKeyBytes = ByteHelper.HexStringToBytes(AesKey);
            // Rejects an unparseable string and any length other than 16 bytes; a 32-character hex
            // string gives 16 bytes and passes.
            if (aesKeyBytes == null || aesKeyBytes.Length != 16) throw new Exception(Resources.Enapi.InvalidEncryptionKeyLength);
            // insert AES key
            memoryStreamRequest.Write(aesKeyBytes, 0, aesKeyBytes.Length);
            return memoryStreamRequest.ToArray();
        }

        internal override UInt32 ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            // The device may answer with the key itself or only with a changed notice, so the
            // response command is read from the reply rather than fixed in advance.
            var bytesProcessed = ValidateResponseData(dataBytes, dataBytesOffset, out EnapiCommand responseCommand, out uint payloadOffset, out uint payloadLength);

            // detect AES key response or AES key changed response
            var responseBasecommand = responseCommand.TryGetCommandByteAsEnum<EnapiBaseCommand>();
            if(responseBasecommand != null)
            {
                switch (responseBasecommand)
                {
                    case EnapiBaseCommand.ENAPI_AES_KEY:
                        // Only the first 16 payload bytes are copied; any further bytes are
                        // ignored.
                        if (payloadLength < 16) throw new Exception("Insufficent AES key payload!");
                        // get AES key
                        var aesKeyBytes = new byte[16];
                        Array.Copy(dataBytes, payloadOffset, aesKeyBytes, 0, 16);
                        AesKey = ByteHelper.BytesToHexString(aesKeyBytes);
                        break;
                    case EnapiBaseCommand.ENAPI_AES_KEY_CHANGED:
                        // The changed notice only needs a non-empty payload, and its content is
                        // not read.
                        if (payloadLength < 1) throw new Exception("Insufficent payload!");
                        break;
                    default:
                        throw new Exception($"Unexpected AES KEY response command: {responseBasecommand}");
                }
            }
            else
            {
                throw new Exception($"Invalid AES KEY response command: {responseCommand}");
            }


            return bytesProcessed;
        }
    }
}
