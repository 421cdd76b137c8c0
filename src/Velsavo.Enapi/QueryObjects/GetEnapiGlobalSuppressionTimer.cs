using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Enapi.Resources;

namespace Velsavo.Enapi.QueryObjects
{
	/// <summary>
	/// Query class for query commands in ENAPI_TABLE_C031 that shall read.
	///
	/// Sends in ByteArray representing Request - Suppression Timer Get Request
	/// Recieves in the ByteArray respons: Suppression Timer Response
	///
	/// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
	/// 
	/// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C031
	/// </summary>
	internal class GetEnapiGlobalSuppressionTimer : AbstractEnapiQueryObject
	{
		/// <summary>
		/// Constructor of <see cref="GetEnapiGlobalSuppressionTimer"/> when using the Query/Response
		/// pattern and expecting a response back.
		/// Use this when you want to read <see cref="EnapiGlobalSuppressionTimer"/> from an enapi-device.
		/// </summary>
		public GetEnapiGlobalSuppressionTimer()
		{
		}

		/// <summary>
		/// The <see cref="EnapiGlobalSuppressionTimer"/> that will be fetched from Enapi-device
		/// </summary>
		public EnapiGlobalSuppressionTimer SuppressionTimer { get; protected set; }

		/// <summary>
		/// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
		/// </summary>
		/// <param name="version"></param>
		/// <returns>enapi-datagram to send to Enapi-device</returns>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			// The read request has no payload. Only the command goes out.
			return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_MESSAGE_SUPRESSION_TIMER)).ToArray();
		}

		/// <summary>
		/// Generates <seealso cref="EnapiGlobalSuppressionTimer"/> from enapi-response.
		/// </summary>
		/// <param name="version">enapi-version used in Enapi-device to which request was sent</param>
		/// <param name="dataBytes">response bytes recived from <see cref="Enapi"/>-device</param>
		/// <param name="dataBytesOffset">index pointing to response data section in response bytes (ignoring data before this dataBytesOffset)</param>
		/// <exception cref="Exception">if the input data is not in correct format</exception>
		/// <returns>how many bytes was processed from input</returns>
		internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
		{
			uint beginOfPayloadOffset;
			// SetEnapiGlobalSuppressionTimer inherits this method, so a reply to a set request is
			// also checked against the read command ENAPI_MESSAGE_SUPRESSION_TIMER.
			uint responseLength = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_MESSAGE_SUPRESSION_TIMER), out beginOfPayloadOffset, 1);
			// The single payload byte is wrapped as is. For a set query this replaces the value
			// given to the constructor with the one the device reports.
			this.SuppressionTimer = new EnapiGlobalSuppressionTimer(dataBytes[beginOfPayloadOffset]);
			return responseLength;
		}
	}

	/// <summary>
	/// Query class for query commands in ENAPI_TABLE_C031 that shall write.
	///
	/// Sends in ByteArray representing Request - Suppression Timer Set Request
	/// Recieves in the ByteArray respons: Suppression Timer Response
	///
	/// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
	/// 
	/// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C031
	/// </summary>
	internal class SetEnapiGlobalSuppressionTimer : GetEnapiGlobalSuppressionTimer
	{
		/// <summary>
		/// Constructor of <see cref="SetEnapiGlobalSuppressionTimer"/> when using the Query/Response
		/// pattern and expecting a response back.
		/// Use this when you want to write <see cref="EnapiGlobalSuppressionTimer"/> on an enapi-device.
		/// </summary>
		/// <param name="suppressionTimer">new <see cref="EnapiGlobalSuppressionTimer"/> for the <see cref="Enapi"/>-device</param>
		internal SetEnapiGlobalSuppressionTimer(EnapiGlobalSuppressionTimer suppressionTimer)
		{
			// Stored so GenerateRequest can write its RawValue. The value must not be null,
			// because GenerateRequest dereferences it.
			this.SuppressionTimer = suppressionTimer;
		}

		/// <summary>
		/// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
		/// </summary>
		/// <param name="version"></param>
		/// <returns>enapi-datagram to send to Enapi-device</returns>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			// The payload length 1 must match the single byte written below. If another byte is
			// added, raise this count with it.
			MemoryStream stream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_MESSAGE_SUPRESSION_TIMER, 1));
			stream.WriteByte(this.SuppressionTimer.RawValue);
			return stream.ToArray();
		}
	}
}
