using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Mbus.Models;
using log4net;

namespace Velsavo.Enapi.QueryObjects
{
	/// <summary>
	/// Query class for query commands in ENAPI_TABLE_C104 that shall read.
	///
	/// Sends in ByteArray representing Request table 6900 - Start time Get Request
	/// Recieves in the ByteArray respons: Start Time Get Response
	///
	/// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
	/// 
	/// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C104
	/// </summary>
	internal class GetEnapiStartTime : AbstractEnapiQueryObject
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(GetEnapiStartTime));

		/// <summary>
		/// Constructor of <see cref="GetEnapiStartTime"/> when using the Query/Response pattern and expecting a response back.
		/// Use this when you want to read <see cref="EnapiStartTime"/> from Enapi-device.
		/// </summary>
		public GetEnapiStartTime()
		{
		}

		/// <summary>
		/// The <see cref="EnapiStartTime"/> that will be fetched from Enapi-device
		/// </summary>
		public EnapiStartTime StartTime { get; protected set; }

		/// <summary>
		/// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
		/// </summary>
		/// <param name="version"></param>
		/// <returns>enapi-datagram to send to Enapi-device</returns>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_START_TIME)).ToArray();
		}

		/// <summary>
		/// Generates <seealso cref="EnapiStartTime"/> from enapi-response.
		/// </summary>
		/// <param name="version">enapi-version used in Enapi-device to which request was sent</param>
		/// <param name="dataBytes">response bytes recived from <see cref="Enapi"/>-device</param>
		/// <param name="dataBytesOffset">index pointing to response data section in response bytes (ignoring data before this dataBytesOffset)</param>
		/// <exception cref="Exception">if the input data is not in correct format</exception>
		/// <returns>how many bytes was processed from input</returns>
		internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
		{
			// Workaround for dry-contact loggers with SVN 100-145 that report a wrong length for the start date bytes
			if (version?.DeviceType == MbusDeviceType.DOOR_WINDOW && version?.Version == 11 && version?.Svn <= 145 && version?.Svn >= 100)
			{
				// Affected devices report a wrong length, so the length byte is rewritten before
				// validation reads it. The new value counts every byte from dataBytesOffset to the
				// end of the array. For example, an array of 30 bytes with offset 4 sets the byte
				// at index 5 to 26. This changes the caller's buffer. Convert.ToByte throws if
				// more than 255 bytes remain. A null version skips this step.
				dataBytes[dataBytesOffset + 1] = Convert.ToByte(dataBytes.Length - dataBytesOffset);
			}

			// /Workaround

			uint beginOfPayloadOffset, payloadLength;
			// The start time payload has no fixed size. The actual payload length is therefore
			// taken back from validation and passed to the parser.
			uint responseLength = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_START_TIME), out beginOfPayloadOffset, out payloadLength, 1);
			// Parsing gets the device version as well as the bytes.
			this.StartTime = EnapiStartTime.CreateFromBytes(version, dataBytes, beginOfPayloadOffset, payloadLength);
			return responseLength;
		}
	}

	/// <summary>
	/// Query class for query commands in ENAPI_TABLE_C104 that shall write.
	///
	/// Sends in ByteArray representing Request table 6901 - Start time Set Request
	/// Recieves in the ByteArray respons: Start Time Response
	///
	/// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
	/// 
	/// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C104
	/// </summary>
	internal class SetEnapiStartTime : GetEnapiStartTime
	{
		/// <summary>
		/// Constructor of <see cref="SetEnapiStartTime"/> when using the Query/Response
		/// pattern and expecting a response back.
		/// Use this when you want to write <see cref="EnapiStartTime"/> on an enapi-device.
		/// </summary>
		/// <param name="startTime">new <see cref="EnapiStartTime"/> for the <see cref="Enapi"/>-device</param>
		internal SetEnapiStartTime(EnapiStartTime startTime)
		{
			// The start time is stored as given. The inherited ProcessResponse overwrites it with
			// the device's reply.
			this.StartTime = startTime;
		}

		/// <summary>
		/// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
		/// </summary>
		/// <param name="version">version but not used right now, same payload in V2 devices</param>
		/// <returns>enapi-datagram to send to Enapi-device</returns>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			// A null StartTime throws here. The bytes depend on the version passed to ToBytes.
			byte[] startTimeBytes = this.StartTime.ToBytes(version);
			int startTimeBytesLength = startTimeBytes.Length;
			// The declared length is taken from the serialized bytes, so the header always matches
			// the payload written next.
			MemoryStream stream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_START_TIME, Convert.ToUInt32(startTimeBytesLength)));
			stream.Write(startTimeBytes, 0, startTimeBytesLength);
			return stream.ToArray();
		}
	}
}
