using System.IO;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Query class for query commands in ENAPI_TABLE_C150 that shall read.
    ///
    /// Sends in ByteArray representing Request
    /// Recieves in the ByteArray respons: Sound Indications
    ///
    /// For <seealso cref="EnapiVersion"/> 11.3.281 or greater
    /// 
    /// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C150
    /// </summary>
    internal class GetEnapiSoundIndications : AbstractEnapiQueryObject
    {
		/// <summary>
		/// This holds the value to write for the Set subclass. After a response it holds the value
		/// the device reported.
		/// </summary>
		public EnapiSoundIndications SoundIndications { get; protected set; }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
			// The read request has no payload.
			return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_GET_SOUND_INDICATIONS)).ToArray();
        }

        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint beginOfPayloadOffset;
            // Validation is asked for one payload byte. That byte is cast to the enum unchecked.
            uint responseLength = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_GET_SOUND_INDICATIONS), out beginOfPayloadOffset, 1);
            this.SoundIndications = (EnapiSoundIndications)dataBytes[beginOfPayloadOffset];
            return responseLength;
        }
    }

    /// <summary>
    /// Query class for query commands in ENAPI_TABLE_C150 that shall write.
    ///
    /// Sends in ByteArray representing Request
    /// Recieves in the ByteArray respons: Sound Indications
    ///
    /// For <seealso cref="EnapiVersion"/> 11.3.281 or greater
    /// 
    /// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C150
    /// </summary>
    internal class SetEnapiSoundIndications : GetEnapiSoundIndications
    {
        /// <summary>
        /// Constructor of Enapi Sound Indications when using the Query/Response pattern and expecting a response back.
        /// </summary>
        /// <param name="soundIndications">Enapi Sound Indications to apply to Enapi-Device</param>
        internal SetEnapiSoundIndications(EnapiSoundIndications soundIndications)
        {
            // The inherited ProcessResponse replaces this value with the device's reply.
            this.SoundIndications = soundIndications;
        }

        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // The declared payload length of 1 must match the single byte written next.
            MemoryStream stream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_SOUND_INDICATIONS, 1));
            stream.WriteByte((byte)this.SoundIndications);
            return stream.ToArray();
        }
    }
}
