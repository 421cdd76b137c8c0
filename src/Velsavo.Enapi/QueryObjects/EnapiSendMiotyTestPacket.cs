using System;
using System.IO;
using System.Linq;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Query class for query commands in ENAPI_TABLE_E0 that shall send single test Mioty UL Event packet.
    ///
    /// Sends in ByteArray representing Request table Send Mioty Test Packet
    /// Recieves in the ByteArray respons: Send Mioty Test response
    ///
    /// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
    /// 
    /// @see ENAPI_Programming_manual section 3.5.2 ENAPI table E0
    /// </summary>
    internal class EnapiSendMiotyTestPacket : AbstractEnapiQueryObject
    {
        /// <summary>
        /// If test was successful.
        /// </summary>
        public bool Successful { get; private set; }
        
        /// <summary>
        /// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
        /// </summary>
        /// <param name="version"></param>
        /// <returns>enapi-datagram to send to Enapi-device</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The request has no payload. Only the command header is sent.
            return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_SET_SEND_MIOTY_TEST_PACKET)).ToArray();
        }
        
        /// <summary>
        /// Generates <seealso cref="EnapiSendMiotyTestPacket"/> from enapi-response.
        /// </summary>
        /// <param name="version">enapi-version used in Enapi-device to which request was sent</param>
        /// <param name="dataBytes">response bytes recived from <see cref="Enapi"/>-device</param>
        /// <param name="dataBytesOffset">index pointing to response data section in response bytes (ignoring data before this dataBytesOffset)</param>
        /// <exception cref="Exception">if the input data is not in correct format</exception>
        /// <returns>how many bytes was processed from input</returns>
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint beginOfPayloadOffset;
            // The reply is checked against ENAPI_MIOTY_TEST_PACKET, not the request command. At
            // least 1 payload byte is required, so the byte read below is in range.
            uint responseLength = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable1Command.ENAPI_MIOTY_TEST_PACKET), out beginOfPayloadOffset, 1);
            byte success = dataBytes[beginOfPayloadOffset];
            // Only the value 1 counts as success. Any other byte, including 0, leaves Successful
            // false.
            this.Successful = success == 1 ? true : false;

            return responseLength;
        }
    }
}
