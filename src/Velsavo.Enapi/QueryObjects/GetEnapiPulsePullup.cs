using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Enapi.Resources;

namespace Velsavo.Enapi.QueryObjects
{
	/// <summary>
	/// Query class for query commands in ENAPI_TABLE_C163 that shall read <see cref="EnapiPulsePullup"/>.
	///
	/// Sends in ByteArray representing Query.Pulse Pullup Get.
	/// Recieves in the ByteArray respons: .Pulse Pullup Response.
	///
	/// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
	/// 
	/// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C163
	/// </summary>
	internal class GetEnapiPulsePullup : AbstractEnapiQueryIndexedObject
	{
		/// <summary>
		/// Constructor of <see cref="GetEnapiPulsePullup"/> when using the Query/Response pattern and expecting a response back.
		/// Use this when you want to read <see cref="EnapiPulsePullup"/> from Enapi-device.
		/// </summary>
		/// <param name="index">The index of the pulse to retrieve</param>
		internal GetEnapiPulsePullup(byte index) : base(index) { }

		/// <summary>
		/// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
		/// </summary>
		/// <param name="version"></param>
		/// <returns>enapi-datagram to send to Enapi-device</returns>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			// The payload length 1 covers only the index byte written next. It must change if more
			// bytes are written.
			MemoryStream stream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_GET_PULSE_PULLUP, 1));
			stream.WriteByte(base.Index);
			return stream.ToArray();
		}

		/// <summary>
		/// Generates <seealso cref="EnapiPulsePullup"/> from enapi-response.
		/// </summary>
		/// <param name="version">enapi-version used in Enapi-device to which request was sent</param>
		/// <param name="dataBytes">response bytes recived from <see cref="Enapi"/>-device</param>
		/// <param name="dataBytesOffset">index pointing to response data section in response bytes (ignoring data before this dataBytesOffset)</param>
		/// <exception cref="Exception">if the input data is not in correct format</exception>
		/// <returns>how many bytes was processed from input</returns>
		internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
		{
			uint beginOfPayloadOffset;
			// The reply is checked against the get command with length 0, and it needs two payload
			// bytes. SetEnapiPulsePullup inherits this check for its replies.
			uint responseLength = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_GET_PULSE_PULLUP, 0), out beginOfPayloadOffset, 2);
			// The first payload byte is skipped and never compared with Index. The pullup is the
			// second byte, cast without a membership check.
			this.PulsePullup = (EnapiPulsePullup)dataBytes[beginOfPayloadOffset + 1];
			return responseLength;
		}

		/// <summary>
		/// The <see cref="EnapiPulsePullup"/> that will be fetched from Enapi-device
		/// </summary>
		public EnapiPulsePullup PulsePullup { get; protected set; }
	}

	/// <summary>
	/// Query class for query commands in ENAPI_TABLE_C163 that shall write <see cref="EnapiPulsePullup"/>.
	///
	/// Sends in ByteArray representing Query.Pulse Pullup Set.
	/// Recieves in the ByteArray respons: .Pulse Pullup Response.
	///
	/// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
	/// 
	/// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C163
	/// </summary>
	internal class SetEnapiPulsePullup : GetEnapiPulsePullup
	{
		/// <summary>
		/// Constructor of <see cref="SetEnapiPulsePullup"/> when using the Query/Response pattern and expecting a response back.
		/// Use this when you want to write pulse pullup on an enapi-device.
		/// </summary>
		/// <param name="index">The index of the pulse to write</param>
		/// <param name="pullup">set PulseInput pullup</param>
		internal SetEnapiPulsePullup(byte index, EnapiPulsePullup pullup)
			: base(index)
		{
			// Stored for GenerateRequest. A later ProcessResponse overwrites it with the value the
			// device reports.
			this.PulsePullup = pullup;
		}

		/// <summary>
		/// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
		/// </summary>
		/// <param name="version"></param>
		/// <returns>enapi-datagram to send to Enapi-device</returns>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			// Length 2 is the index byte followed by the pullup byte. The device reads them in
			// that order.
			MemoryStream stream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_PULSE_PULLUP, 2));
			stream.WriteByte(base.Index);
			stream.WriteByte((byte)PulsePullup);
			return stream.ToArray();
		}
	}
}
