using System;
using System.Linq;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Query class for query commands in ENAPI_TABLE_C000 that check if an <see cref="Enapi"/>-device is available for communication on Ethernet.
    /// </summary>
    internal class GetEnapiReady : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Returns avaliable-flag from the <see cref="Enapi"/>-device.
        /// </summary>
        public bool Available { get; protected set; }

        /// <summary>
        /// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
        /// </summary>
        /// <param name="version"></param>
        /// <returns>enapi-datagram to send to Enapi-device</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_READY)).ToArray();
        }

        /// <summary>
        /// Reads the avaliable-flag from enapi-response.
        /// </summary>
        /// <param name="version">enapi-version used in Enapi-device to which request was sent</param>
        /// <param name="dataBytes">response bytes recived from <see cref="Enapi"/>-device</param>
        /// <param name="dataBytesOffset">index pointing to response data  section in response bytes (ignoring data before this dataBytesOffset)</param>
        /// <exception cref="Exception">if the input data is not in correct format</exception>
        /// <returns>how many bytes was processed from input</returns>
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint payloadBeginOffset;
            uint payloadLength;

            // No expected command is passed, because the device may answer with either ACK or
            // NACK.
            uint responseLength = this.ValidateResponseData(dataBytes, dataBytesOffset, out var responseCommand, out payloadBeginOffset, out payloadLength);

            // Null means the reply command is not an EnapiBaseCommand, and such a reply is
            // rejected.
            var responseCommandByte = responseCommand.TryGetCommandByteAsEnum<EnapiBaseCommand>();
            if (responseCommandByte == null)
            {
                throw new Exception(string.Format("Unexpected response command {0}", responseCommand));
            }
            switch (responseCommandByte)
            {
                case EnapiBaseCommand.ENAPI_ACK:
                case EnapiBaseCommand.ENAPI_NACK:
                    // ACK sets Available to true and NACK sets it to false.
                    Available = responseCommandByte == EnapiBaseCommand.ENAPI_ACK;
                    return responseLength;
                // Any other base command is consumed without touching Available. On a new object,
                // Available then stays false.
                default:
                    return responseLength;
            }
        }
    }
}
