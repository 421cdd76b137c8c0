using System;
using System.IO;
using System.Linq;
using Velsavo.Enapi.Exceptions;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Base class for enAPI queried objects.
    /// </summary>
    public abstract class AbstractEnapiQueryObject
    {

        /// <summary>
        /// Command requested from module
        /// </summary>
        public EnapiCommand RequestedCommand { get; private set; } 

        internal AbstractEnapiQueryObject()
        {
        }

        /// <summary>
        /// Generates an enAPI command for a memory stream and sets the requested command
        /// </summary>
        /// <param name="command">Command to generate for memory stream</param>
        /// <returns cref="MemoryStream">Memory stream containing enAPI command bytes</returns>
        protected virtual MemoryStream GenerateRequestMemoryStream(EnapiCommand command)
        {
            var memoryStreamRequest = new MemoryStream();

            // RequestedCommand is set only here. Validation exceptions report it, so it stays null
            // if no request was generated through this method.
            RequestedCommand = command;

            var commandBytes = command.ToBytes(false);
            memoryStreamRequest.Write(commandBytes, 0, commandBytes.Length);

            return memoryStreamRequest;
        }

        internal abstract byte[] GenerateRequest(EnapiVersion version);

        internal abstract UInt32 ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset);

        /// <summary>
        /// Validates the data packet received from enAPI for the command performed
        /// </summary>
        /// <param name="dataBytes">Data bytes received from enAPI device</param>
        /// <param name="dataBytesOffset">Offset within the data bytes received</param>
        /// <returns cref="uint">Number of bytes processed in the data packet</returns>
        protected virtual UInt32 ValidateResponseData(byte[] dataBytes, UInt32 dataBytesOffset)
		{
            EnapiCommand dummyCommand;
            UInt32 dummyPayloadOffset, dummyPayloadLength;
			return ValidateResponseData(dataBytes, dataBytesOffset, out dummyCommand, out dummyPayloadOffset, out dummyPayloadLength);
		}

        /// <summary>
        /// Validates the data packet received from enAPI for the command performed
        /// </summary>
        /// <param name="dataBytes">Data bytes received from enAPI device</param>
        /// <param name="dataBytesOffset">Offset within the data bytes received</param>
        /// <param name="responseCommand">Out returning the enAPI response command instance</param>
        /// <returns cref="uint">Number of bytes processed in the data packet</returns>
        protected virtual UInt32 ValidateResponseData(byte[] dataBytes, UInt32 dataBytesOffset, out EnapiCommand responseCommand, out UInt32 payloadOffset, out UInt32 payloadLength)
		{
			// No expected command is passed, so any reply that survives the status checks is
			// accepted.
			return ValidateResponseData(dataBytes, dataBytesOffset, null, out responseCommand, out payloadOffset, out payloadLength);
		}

		protected virtual UInt32 ValidateResponseData(byte[] dataBytes, UInt32 dataBytesOffset, EnapiCommand expectedCommand, UInt32? minPayloadLength=null)
		{
			UInt32 dummyPayloadOffset, dummyPayloadLength;
			return ValidateResponseData(dataBytes, dataBytesOffset, expectedCommand, out dummyPayloadOffset, out dummyPayloadLength, minPayloadLength);
		}

		protected virtual UInt32 ValidateResponseData(byte[] dataBytes, UInt32 dataBytesOffset, EnapiCommand expectedCommand, out UInt32 payloadOffset, UInt32? minPayloadLength=null)
		{
			UInt32 dummyPayloadLength;
			return ValidateResponseData(dataBytes, dataBytesOffset, expectedCommand, out payloadOffset, out dummyPayloadLength, minPayloadLength);
		}

		protected virtual UInt32 ValidateResponseData(byte[] dataBytes, UInt32 dataBytesOffset, EnapiCommand expectedCommand, out uint payloadOffset, out uint payloadLength, UInt32? minPayloadLength=null)
		{
			EnapiCommand dummyCommand;
			UInt32 bytesProcessed = ValidateResponseData(dataBytes, dataBytesOffset, expectedCommand, out dummyCommand, out payloadOffset, out payloadLength);
			// The minimum payload check runs after full validation, so status and command-mismatch
			// exceptions take precedence over it.
			if(minPayloadLength != null && minPayloadLength.Value > payloadLength) throw new EnapiCommandValidationFailedException(RequestedCommand, "Not enough bytes in payload!");
			
			return bytesProcessed;
		}


		/// <summary>
		/// Validates the data packet received from enAPI before the command is performed.
		/// </summary>
		/// <param name="dataBytes">Data bytes received from enAPI device</param>
		/// <param name="dataBytesOffset">Offset within the data bytes received</param>
		/// <param name="expectedCommand">If not null, expected command received in response to requested command</param>
		/// <param name="responseCommand">Out returning the enAPI response command instance</param>
		/// <param name="payloadOffset">Out returning offset position for payload start</param>
		/// <param name="payloadLength">Out returning length of command payload</param>
		/// <returns cref="uint">Number of bytes processed in the data packet</returns>
		protected virtual UInt32 ValidateResponseData(byte[] dataBytes, UInt32 dataBytesOffset, EnapiCommand expectedCommand, out EnapiCommand responseCommand, out UInt32 payloadOffset, out UInt32 payloadLength)
        {
            // This parses the header at dataBytesOffset; a null result means no command could be
            // read.
            responseCommand = EnapiCommand.Create(dataBytes, dataBytesOffset);
            if (responseCommand == null) throw new EnapiCommandValidationFailedException(RequestedCommand, "Missing response command information!");

            // The whole packet, header plus payload, must lie within dataBytes. Its length is
            // returned so the caller can step to the next packet.
            UInt32 byteDataProcessed = responseCommand.PacketLength;
            if (dataBytes.Length < (dataBytesOffset + byteDataProcessed)) throw new EnapiCommandValidationFailedException(RequestedCommand, "Insufficient bytes/invalid packet data!");

            // return data offset to point to command data rather than start of packet
            payloadOffset = dataBytesOffset + responseCommand.HeaderLength;
            payloadLength = responseCommand.PayloadLength;
            
            // Check for common exceptions
            var responseBaseCommand = responseCommand.TryGetCommandByteAsEnum<EnapiBaseCommand>();
            
            // Device status replies are checked before the expected-command match, so they surface
            // as specific exceptions rather than as a generic mismatch.
            if(responseBaseCommand != null) 

            {
                var expectedBaseCommand = expectedCommand?.TryGetCommandByteAsEnum<EnapiBaseCommand>();

                switch (responseBaseCommand)
                {
                    case EnapiBaseCommand.ENAPI_ENCRYPTION:
                        // Encryption and autolock replies are accepted only when that same base
                        // command was expected.
                        if (expectedBaseCommand == null || expectedBaseCommand.Value != EnapiBaseCommand.ENAPI_ENCRYPTION) throw new EnapiCommandEncryptionKeyRequiredException(RequestedCommand);
                        break;
                    case EnapiBaseCommand.ENAPI_AUTOLOCK:
                        if (expectedBaseCommand == null || expectedBaseCommand.Value != EnapiBaseCommand.ENAPI_AUTOLOCK) throw new EnapiCommandAutolockDetectedException(RequestedCommand);
                        break;
                    case EnapiBaseCommand.ENAPI_PASSWORD_REQUIRED:
                        byte? passwordRequiredAccessGroup = null;
                        if(payloadLength > 0)
                        {
                            // The lowest set bit gives the 1-based access group; e.g. 0x0C gives
                            // group 3. A zero byte or an empty payload reports no group.
                            var accessGroupsByte = dataBytes[payloadOffset];
                            for (var bit = 0; bit < 8; bit++)
                            {
                                if (((accessGroupsByte >> bit) & 1) != 0)
                                {
                                    passwordRequiredAccessGroup = Convert.ToByte(bit + 1);
                                    break;
                                }
                            }
                        }
                        throw new EnapiPasswordRequiredForAccessGroupException(RequestedCommand, passwordRequiredAccessGroup);
                    // Factory reset and unsupported-message replies always throw, even when that
                    // command was expected.
                    case EnapiBaseCommand.ENAPI_DO_FACTORY_RESET:
                        throw new EnapiCommandDoFactoryResetException(RequestedCommand);
                    case EnapiBaseCommand.ENAPI_MESSAGE_NOT_SUPPORTED:
                        throw new EnapiCommandNotSupportedException(RequestedCommand);
                    default: break;
                }
            }

            // Without an expected command, any remaining reply is accepted.
            if(expectedCommand != null && !responseCommand.Equals(expectedCommand))
            {
				throw new EnapiCommandValidationFailedException(RequestedCommand, 
                    $"Unexpected command found; {responseCommand} is NOT the expected {expectedCommand}");
            }

			return byteDataProcessed;
		}

    }
}
