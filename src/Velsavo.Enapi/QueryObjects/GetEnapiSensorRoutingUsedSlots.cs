using Velsavo.Enapi.Models;
using Velsavo.Enapi.Resources;
using Velsavo.Helpers;

namespace Velsavo.Enapi.QueryObjects
{
	/// <summary>
	/// Query class for query commands in ENAPI_TABLE_C048 that shall read.
	///
	/// Sends in ByteArray representing Request table 2000 - Sensor Routing Table used slots Request
	/// Recieves in the ByteArray respons: Sensor Routing Table Used Slots
	///
	/// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
	/// 
	/// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C048
	/// </summary>
	internal class GetEnapiSensorRoutingUsedSlots : AbstractEnapiQueryObject
	{
		/// <summary>
		/// The Sensor Routing Table used slots that will be fetched from the Enapi-device
		/// </summary>
		public uint NbrOfUsedSlots { get; protected set; }

		/// <summary>
		/// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
		/// </summary>
		/// <param name="version"></param>
		/// <returns>enapi-datagram to send to Enapi-device</returns>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			// The read request has no payload.
			return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_USED_SENSOR_ROUTING_SLOTS)).ToArray();
		}

		/// <summary>
		/// Generates the number of used sensor routing slots from enapi-response.
		/// </summary>
		/// <param name="version">enapi-version used in Enapi-device to which request was sent</param>
		/// <param name="dataBytes">response bytes recived from <see cref="Enapi"/>-device</param>
		/// <param name="dataBytesOffset">index pointing to response data section in response bytes (ignoring data before this dataBytesOffset)</param>
		/// <exception cref="Exception">if the input data is not in correct format</exception>
		/// <returns>how many bytes was processed from input</returns>
		internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
		{
			uint beginOfPayloadOffset;
			// The count is carried in a two-byte payload.
			uint responseLength = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_USED_SENSOR_ROUTING_SLOTS), out beginOfPayloadOffset, 2);

			// Two bytes are read as an unsigned short and widened to uint, so the count never
			// exceeds 65535.
			this.NbrOfUsedSlots = (uint)ByteHelper.BytesToUnsignedShort(dataBytes, beginOfPayloadOffset, true);
			return responseLength;
		}
	}
}
