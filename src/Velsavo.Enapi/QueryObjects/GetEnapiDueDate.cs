using Velsavo.Enapi.Models;
using Velsavo.Helpers;
using System.IO;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Returns the Enapi device's Due date of specified index.
    /// </summary>
    internal class GetEnapiDueDate : AbstractEnapiQueryIndexedObject
    {
        /// <summary>
        /// The Due date of specified index.
        /// </summary>
        public EnapiDueDate DueDate { get; protected set; }

        /// <summary>
        /// Returns a new <see cref="GetEnapiDueDate"/> object.
        /// </summary>
        /// <param name="index">The Due date's index value.</param>
        internal GetEnapiDueDate(byte index) : base(index) { }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The payload is one byte, the due date index.
            var requestMemoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(
                EnapiBaseCommand.ENAPI_DUE_DATE, 1
                ));

            // This index byte must match the length of 1 declared above.
            requestMemoryStream.WriteByte(base.Index);

            return requestMemoryStream.ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            // Payload layout: byte 0, then byte 1 for the type, then bytes 2-5 for the time. Byte
            // 0 is not read.
            var headerResponseDataLength = ValidateResponseData(
                dataBytes, dataBytesOffset, EnapiCommand.Create(
                    EnapiBaseCommand.ENAPI_DUE_DATE, 0
                    ), out uint headerIndexOfPayload, 6
                );

            DueDate = new EnapiDueDate();

            // The type is cast without validation, so unknown values pass through.
            DueDate.Type = (EnapiDueDateType)dataBytes[headerIndexOfPayload + 1];
            DueDate.DateTime = ByteHelper.BytesToDateTimeWithOffset(dataBytes, headerIndexOfPayload + 2);

            return headerResponseDataLength;
        }
    }

    /// <summary>
    /// Sets the Enapi device's Due date of specified index.
    /// <para>Throws an exception if the command fails.</para>
    /// </summary>
    internal class SetEnapiDueDate : GetEnapiDueDate
    {
        /// <summary>
        /// Returns a new <see cref="SetEnapiDueDate"/> object.
        /// </summary>
        /// <param name="index">The Due date's index value.</param>
        /// <param name="dueDate">The Due date to set.</param>
        internal SetEnapiDueDate(byte index, EnapiDueDate dueDate) : base(index)
        {
            // DueDate must not be null, because GenerateRequest reads its Type and DateTime.
            DueDate = dueDate;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The 6 payload bytes are the index, the type and a 4-byte time. This is the same
            // layout the inherited ProcessResponse parses from the reply.
            var requestMemoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(
                EnapiBaseCommand.ENAPI_SET_DUE_DATE, 6
                ));

            requestMemoryStream.WriteByte(base.Index);
            requestMemoryStream.WriteByte((byte)DueDate.Type);
            requestMemoryStream.Write(ByteHelper.DateTimeToBytesRemoveOffset(DueDate.DateTime), 0, 4);

            return requestMemoryStream.ToArray();
        }
    }
}
