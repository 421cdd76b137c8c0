using System;
using System.IO;
using System.Linq;
using Velsavo.Enapi.Models;
using Velsavo.Helpers;

namespace Velsavo.Enapi.QueryObjects
{
	/// <summary>
	/// Query class for query commands in ENAPI_TABLE_C045 that shall read.
	///
	/// Sends in ByteArray representing Request table: 2D, "Start Reed Timer Get Request"
	/// Recieves in the ByteArray respons: "Start Reed Timer Response"
	///
	/// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
	/// 
	/// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C045
	/// </summary>
	internal class GetEnapiStartupReedTimer : AbstractEnapiQueryObject
	{
		/// <summary>
		/// The startup reed timer 
		/// </summary>
		public ushort StartupReedTimer { get; protected set; }

		/// <summary>
		/// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
		/// </summary>
		/// <param name="version"></param>
		/// <returns>enapi-datagram to send to Enapi-device</returns>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			// The read request has no payload.
			return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_STARTUP_REED_TIMER)).ToArray();
		}

		/// <summary>
		/// Generates startup reed timer from enapi-response.
		/// </summary>
		/// <param name="version">enapi-version used in Enapi-device to which request was sent</param>
		/// <param name="dataBytes">response bytes recived from <see cref="Enapi"/>-device</param>
		/// <param name="dataBytesOffset">index pointing to response data section in response bytes (ignoring data before this dataBytesOffset)</param>
		/// <exception cref="Exception">if the input data is not in correct format</exception>
		/// <returns>how many bytes was processed from input</returns>
		internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
		{
			uint beginOfPayloadOffset;
			// The timer is carried in a two-byte payload.
			uint responseLength = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_STARTUP_REED_TIMER), out beginOfPayloadOffset, 2);
			// The same flag (true) is used when writing in SetEnapiStartupReedTimer, so a written
			// value reads back unchanged.
			this.StartupReedTimer = ByteHelper.BytesToUnsignedShort(dataBytes, beginOfPayloadOffset, true);
			return responseLength;
		}
	}

	/// <summary>
	/// Query class for query commands in ENAPI_TABLE_C045 that shall write.
	///
	/// Sends in ByteArray representing Request table: 2C, "Set Reed Timer Request"
	/// Recieves in the ByteArray respons: "Start Reed Timer Response"
	///
	/// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
	/// 
	/// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C045
	/// </summary>
	internal class SetEnapiStartupReedTimer : GetEnapiStartupReedTimer
	{
		/// <summary>
		/// Constructor of <see cref="SetEnapiStartupReedTimer"/> when using the Query/Response
		/// pattern and expecting a response back.
		/// Use this when you want to write <see cref="ushort"/> on an enapi-device.
		/// </summary>
		/// <param name="startupReedTimer">new <see cref="ushort"/> for the <see cref="Enapi"/>-device</param>
		internal SetEnapiStartupReedTimer(ushort startupReedTimer)
		{
			// The inherited ProcessResponse replaces this value with the device's reply.
			this.StartupReedTimer = startupReedTimer;
		}

		/// <summary>
		/// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
		/// </summary>
		/// <param name="version"></param>
		/// <returns>ByteArray to send to Enapi-device</returns>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			// The declared payload length of 2 must match the two bytes written next.
			MemoryStream stream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_STARTUP_REED_TIMER, 2));
			// The flag must stay equal to the one used when reading the reply.
			stream.Write(ByteHelper.UnsignedShortToBytes(this.StartupReedTimer, true), 0, 2);
			return stream.ToArray();
		}

	}
}
