/*
 * Sends any command with an optional raw payload and captures whatever command and payload come
 * back, without checking the reply against the request. GenerateRequest sizes the header from
 * RequestPayload, treating null as empty. ProcessResponse copies the reply's command bytes and
 * payload into the response properties.
 */
using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using System;

namespace Velsavo.Enapi.QueryObjects
{
    internal class EnapiCustomQuery : AbstractEnapiQueryObject
    {
        #region public properties

        /// <summary>
        /// The command to update in the Enapi device.
        /// </summary>
        public byte[] RequestCommand { get; protected set; }

        /// <summary>
        /// May be null or empty; either way the header declares zero payload bytes and nothing is
        /// appended.
        /// </summary>
        public byte[] RequestPayload { get; protected set; }

        /// <summary>
        /// The command to update in the Enapi device.
        /// </summary>
        public byte[] ResponseCommand { get; protected set; }

        /// <summary>
        /// The Enapi device's payload back from the command.
        /// </summary>
        public byte[] ResponsePayload { get; protected set; }

        #endregion public properties

        public EnapiCustomQuery(byte[] command, byte[] payload)
        {
            RequestCommand = command;
            RequestPayload = payload;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            uint payloadLength = 0;

            if (RequestPayload != null)
            {
                payloadLength += Convert.ToUInt32(RequestPayload.Length);
            }

            var memoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(
                RequestCommand, 0, payloadLength
                ));

            if (RequestPayload != null && RequestPayload.Length > 0)
            {
                memoryStream.Write(RequestPayload, 0, RequestPayload.Length);
            }

            return memoryStream.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            // This overload does not check the reply against an expected command; it reports the
            // reply's command, payload index and payload length instead.
            var headerResponseDataLength = ValidateResponseData(
                dataBytes, dataBytesOffset, out EnapiCommand command,
                out uint headerIndexOfPayload, out uint payloadDataLength
                );

            ResponseCommand = command.ToBytes(true);

            // An empty reply payload leaves ResponsePayload null rather than a zero-length array.
            // Otherwise payloadDataLength bytes are copied from the payload index onward.
            if (payloadDataLength > 0)
            {
                ResponsePayload = new byte[payloadDataLength];
                Array.Copy(dataBytes, headerIndexOfPayload, ResponsePayload, 0, payloadDataLength);
            }
            else
            {
                ResponsePayload = null;
            }

            return headerResponseDataLength;
        }
    }
}
