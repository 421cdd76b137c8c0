using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using System;
using System.IO;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Returns the Enapi device's current clock.
    /// </summary>
    internal class GetEnapiCurrentClock : AbstractEnapiQueryObject
    {
        /// <summary>
        /// The current clock.
        /// </summary>
        public DateTime CurrentClock { get; protected set; }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // No payload follows the command header, so nothing is written before the array is
            // returned.
            return GenerateRequestMemoryStream(EnapiCommand.Create(
                EnapiBaseCommand.ENAPI_CLOCK
                )).ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            var headerResponseDataLength = ValidateResponseData(
                dataBytes, dataBytesOffset, EnapiCommand.Create(
                    EnapiBaseCommand.ENAPI_CLOCK, 0
                    ), out uint headerIndexOfPayload, 4
                );

            // Reads the 4-byte time at the start of the payload. SetEnapiCurrentClock writes the
            // same 4-byte form.
            CurrentClock = ByteHelper.BytesToDateTimeWithOffset(dataBytes, headerIndexOfPayload);

            return headerResponseDataLength;
        }
    }

    /// <summary>
    /// Sets the Enapi device's current clock.
    /// <para>Throws an exception if the command fails.</para>
    /// </summary>
    internal class SetEnapiCurrentClock : GetEnapiCurrentClock
    {
        /// <summary>
        /// Returns a new <see cref="SetEnapiCurrentClock"/> object.
        /// </summary>
        /// <param name="currentClock">The current clock to set.</param>
        internal SetEnapiCurrentClock(DateTime currentClock)
        {
            CurrentClock = currentClock;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The declared length of 4 matches the single 4-byte time written below. The inherited
            // ProcessResponse expects an ENAPI_CLOCK reply and overwrites CurrentClock with the
            // value the device returns.
            var memoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(
                EnapiBaseCommand.ENAPI_SET_CLOCK, 4
                ));

            memoryStream.Write(ByteHelper.DateTimeToBytesRemoveOffset(CurrentClock), 0, 4);

            return memoryStream.ToArray();
        }
    }
}
