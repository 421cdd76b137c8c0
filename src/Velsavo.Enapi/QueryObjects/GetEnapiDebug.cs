using System;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Returns the Enapi device's debug mode.
    /// </summary>
    internal class GetEnapiDebug : AbstractEnapiQueryObject
    {
        /// <summary>
        /// The debug mode.
        /// </summary>
        public EnapiDebug Debug { get; protected set; }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // No payload follows the command header.
            return GenerateRequestMemoryStream(EnapiCommand.Create(
                EnapiBaseCommand.ENAPI_DEBUG
                )).ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            var headerResponseDataLength = ValidateResponseData(
                dataBytes, dataBytesOffset, EnapiCommand.Create(
                    EnapiBaseCommand.ENAPI_DEBUG, 0
                    ), out uint headerIndexOfPayload, 1
                );

            var debug = dataBytes[headerIndexOfPayload];

            // A byte that is not a defined EnapiDebug member throws here, so Debug never holds an
            // undefined enum value from the device.
            if (!EnumHelper.IsValidMember<EnapiDebug>(debug))
            {
                throw new Exception($"Invalid debug value");
            }

            Debug = (EnapiDebug)debug;

            return headerResponseDataLength;
        }
    }

    /// <summary>
    /// Sets the Enapi device's debug mode.
    /// <para>Throws an exception if the command fails.</para>
    /// </summary>
    internal class SetEnapiDebug : GetEnapiDebug
    {
        /// <summary>
        /// Returns a new <see cref="SetEnapiDebug"/> object.
        /// </summary>
        /// <param name="debug">The debug mode to set.</param>
        internal SetEnapiDebug(EnapiDebug debug)
        {
            Debug = debug;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The payload is one byte, the mode written below. The inherited ProcessResponse
            // expects an ENAPI_DEBUG reply, overwrites Debug with the device's value, and throws
            // on an unknown mode.
            var requestMemoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(
                EnapiBaseCommand.ENAPI_SET_DEBUG, 1
                ));

            // The cast keeps only the low byte of the enum value.
            requestMemoryStream.WriteByte((byte)Debug);

            return requestMemoryStream.ToArray();
        }
    }
}
