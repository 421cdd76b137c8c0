using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Enapi.Resources;
using Velsavo.Helpers;

namespace Velsavo.Enapi.QueryObjects
{
	/// <summary>
	/// Query class for query commands in ENAPI_TABLE_C163 that shall read <see cref="EnapiPulseVoltage"/>.
	///
	/// Sends in ByteArray representing Query.Pulse Voltage Get.
	/// Recieves in the ByteArray respons: .Pulse Voltage Response.
	///
	/// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
	/// 
	/// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C163
	/// </summary>
	internal class GetEnapiPulseVoltage : AbstractEnapiQueryObject
	{
		/// <summary>
		/// The <see cref="EnapiPulseVoltage"/> that will be fetched from Enapi-device
		/// </summary>
		public EnapiPulseVoltage PulseVoltage { get; protected set; }

		/// <summary>
		/// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
		/// </summary>
		/// <param name="version"></param>
		/// <returns>enapi-datagram to send to Enapi-device</returns>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			// The read request carries no index or other payload.
			return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_GET_PULSE_VOLTAGE)).ToArray();
		}

		/// <summary>
		/// Generates <seealso cref="EnapiPulseVoltage"/> from enapi-response.
		/// </summary>
		/// <param name="version">enapi-version used in Enapi-device to which request was sent</param>
		/// <param name="dataBytes">response bytes recived from <see cref="Enapi"/>-device</param>
		/// <param name="dataBytesOffset">index pointing to response data section in response bytes (ignoring data before this dataBytesOffset)</param>
		/// <exception cref="Exception">if the input data is not in correct format</exception>
		/// <returns>how many bytes was processed from input</returns>
		internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
		{
			uint beginOfPayloadOffset;
			// Three payload bytes: an enabled flag followed by a 16-bit voltage in millivolts.
			uint responseLength = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_GET_PULSE_VOLTAGE), out beginOfPayloadOffset, 3);
			// Enabled is true only for exactly 0x01. Any other byte, 0x02 included, gives false.
			this.PulseVoltage = new EnapiPulseVoltage()
			{
				Enabled = (dataBytes[beginOfPayloadOffset] == 0x01) ? true : false,
				VoltageInMillis = ByteHelper.BytesToUnsignedShort(dataBytes, beginOfPayloadOffset + 1, true)
			};
			return responseLength;
		}
	}

	/// <summary>
	/// Query class for query commands in ENAPI_TABLE_C163 that shall write <see cref="EnapiPulseVoltage"/>.
	///
	/// Sends in ByteArray representing Query.Pulse Voltage Set.
	/// Recieves in the ByteArray respons: .Pulse Voltage Response.
	///
	/// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
	/// 
	/// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C163
	/// </summary>
	internal class SetEnapiPulseVoltage : GetEnapiPulseVoltage
	{
		/// <summary>
		/// Constructor of <see cref="SetEnapiPulseVoltage"/> when using the Query/Response pattern and expecting a response back.
		/// Use this when you want to write <see cref="EnapiPulseVoltage"/> on an enapi-device.
		/// </summary>
		/// <param name="voltage">new <see cref="EnapiPulseVoltage"/> the <see cref="Enapi"/>-device</param>
		internal SetEnapiPulseVoltage(EnapiPulseVoltage voltage)
		{
			// Stored for GenerateRequest, which dereferences it, so it must not be null. A reply
			// replaces it with a new object.
			this.PulseVoltage = voltage;
		}

		/// <summary>
		/// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
		/// </summary>
		/// <param name="version"></param>
		/// <returns>enapi-datagram to send to Enapi-device</returns>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			// The payload length 1 matches the single enabled byte written below.
			MemoryStream stream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_PULSE_VOLTAGE, 1));
			// The flag is encoded as 1 or 0, which is the same form ProcessResponse reads back.
			stream.WriteByte((this.PulseVoltage.Enabled == true) ? (byte)1 : (byte)0);
			return stream.ToArray();
		}
	}
}
