using System;
using System.IO;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
	/// <summary>
	/// Query class for query commands in ENAPI_TABLE_C128 that shall read.
	///
	/// Sends in ByteArray representing Request
	/// Recieves in the ByteArray respons: Route Messages
	///
	/// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
	/// 
	/// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C128
	/// </summary>
	internal class GetEnapiRouteMessages : AbstractEnapiQueryObject
	{
		/// <summary>
		/// Constructor of <see cref="GetEnapiRouteMessages"/> when using the Query/Response
		/// pattern and expecting a response back.
		/// </summary>
		public GetEnapiRouteMessages()
		{
		}

		/// <summary>
		/// The <see cref="EnapiRouteMessagesMode"/> that will be fetched from Enapi-device
		/// </summary>
		public EnapiRouteMessagesMode Mode { get; protected set; }

		/// <summary>
		/// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
		/// </summary>
		/// <param name="version"></param>
		/// <returns>enapi-datagram to send to Enapi-device</returns>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			// The read request carries no payload, so the command is created without a length.
			return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_ROUTE_ALL_MESSAGES)).ToArray();
		}

		/// <summary>
		/// Generates <seealso cref="EnapiRouteMessagesMode"/> from enapi-response.
		/// </summary>
		/// <param name="version">enapi-version used in Enapi-device to which request was sent</param>
		/// <param name="dataBytes">response bytes recived from <see cref="Enapi"/>-device</param>
		/// <param name="dataBytesOffset">index pointing to response data section in response bytes (ignoring data before this dataBytesOffset)</param>
		/// <exception cref="Exception">if the input data is not in correct format</exception>
		/// <returns>how many bytes was processed from input</returns>
		internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
		{
			uint beginOfPayloadOffset;
			// Validation is asked for a one-byte payload, which is the only byte read below.
			uint responseLength = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_ROUTE_ALL_MESSAGES), out beginOfPayloadOffset, 1);
			// The byte is cast as it is, so a value with no named member still becomes a Mode
			// without an exception.
			this.Mode = (EnapiRouteMessagesMode)dataBytes[beginOfPayloadOffset];
			return responseLength;
		}
	}

	/// <summary>
	/// Query class for query commands in ENAPI_TABLE_C128 that shall write.
	///
	/// Sends in ByteArray representing Request - Set Route Messages Request
	/// Recieves in the ByteArray respons: Route Messages
	///
	/// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
	/// 
	/// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C128
	/// </summary>
	internal class SetEnapiRouteMessages : GetEnapiRouteMessages
	{
		/// <summary>
		/// Constructor of <see cref="SetEnapiRouteMessages"/> when using the Query/Response pattern
		/// and expecting a response back.
		/// Use this when you want to write <see cref="EnapiRouteMessagesMode"/> on an enapi-device.
		/// </summary>
		/// <param name="mode">new <see cref="EnapiRouteMessagesMode"/> for the <see cref="Enapi"/>-device</param>
		internal SetEnapiRouteMessages(EnapiRouteMessagesMode mode)
		{
			// Mode is only the value to send. This class keeps the inherited ProcessResponse, so
			// handling the reply overwrites Mode with the value the device reports.
			this.Mode = mode;
		}

		/// <summary>
		/// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
		/// </summary>
		/// <param name="version"></param>
		/// <returns>enapi-datagram to send to Enapi-device</returns>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			// The declared payload length of 1 must match the single byte written next.
			MemoryStream stream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_ROUTE_ALL_MESSAGES, 1));
			// The enum's underlying value is cut down to one byte for the wire.
			stream.WriteByte((byte)this.Mode);
			return stream.ToArray();
		}
	}
}
