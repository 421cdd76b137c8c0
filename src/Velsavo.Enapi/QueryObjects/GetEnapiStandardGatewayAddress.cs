using System;
using System.IO;
using Velsavo.Enapi.Models;
using Velsavo.Enapi.Resources;
using Velsavo.Helpers;

namespace Velsavo.Enapi.QueryObjects
{
	/// <summary>
	/// Query class for query commands in ENAPI_TABLE_C008 that shall read.
	///
	/// Sends in ByteArray representing Request Standard Gateway Address
	/// Recieves in the ByteArray respons: Response
	///
	/// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
	/// 
	/// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C008
	/// </summary>
	internal class GetEnapiStandardGatewayAddress : AbstractEnapiQueryObject
	{
		/// <summary>
		/// Constructor of <see cref="GetEnapiStandardGatewayAddress"/> when using the Query/Response pattern and expecting a response back.
		/// </summary>
		public GetEnapiStandardGatewayAddress()
		{
		}

		/// <summary>
		/// The address that will be fetched from Enapi-device
		/// </summary>
		public string Address { get; protected set; }

		/// <summary>
		/// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
		/// </summary>
		/// <param name="version"></param>
		/// <returns>enapi-datagram to send to Enapi-device</returns>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			// This command comes from extension table 2, not the base command set.
			return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable2Command.ENAPI_GET_STD_GATEWAY_ADDRESS)).ToArray();
		}

		/// <summary>
		/// Generates the standard gateway address from enapi-response.
		/// </summary>
		/// <param name="version">enapi-version used in Enapi-device to which request was sent</param>
		/// <param name="dataBytes">response bytes recived from <see cref="Enapi"/>-device</param>
		/// <param name="dataBytesOffset">index pointing to response data section in response bytes (ignoring data before this dataBytesOffset)</param>
		/// <exception cref="Exception">if the input data is not in correct format</exception>
		/// <returns>how many bytes was processed from input</returns>
		internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
		{
			uint beginOfPayloadOffset;
			// The payload is four bytes, the size of an IPv4 address.
			uint responseLength = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable2Command.ENAPI_GET_STD_GATEWAY_ADDRESS), out beginOfPayloadOffset, 4);
			// The address is kept as a string built from the four payload bytes.
			this.Address = ByteHelper.BytesToIpAddress(dataBytes, beginOfPayloadOffset);
			return responseLength;
		}
	}

	/// <summary>
	/// Query class for query commands in ENAPI_TABLE_C008 that shall write.
	///
	/// Sends in ByteArray representing Request table 2007 - Set Standard Gateway Address Request
	/// Recieves in the ByteArray respons: Standard Gateway Address Response
	///
	/// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
	/// 
	/// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C008
	/// </summary>
	internal class SetEnapiStandardGatewayAddress : GetEnapiStandardGatewayAddress
	{
		/// <summary>
		/// Constructor of <see cref="SetEnapiStandardGatewayAddress"/> when using the Query/Response
		/// pattern and expecting a response back.
		/// Use this when you want to write the standard gateway address on an enapi-device.
		/// </summary>
		/// <param name="address">new standard gateway address for the <see cref="Enapi"/>-device</param>
		internal SetEnapiStandardGatewayAddress(string address)
		{
			// The string is stored unchecked. It is only converted in GenerateRequest, so a
			// malformed address surfaces when the request is built. The inherited ProcessResponse
			// later overwrites it with the device's reply.
			this.Address = address;
		}

		/// <summary>
		/// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
		/// </summary>
		/// <param name="version"></param>
		/// <returns>enapi-datagram to send to Enapi-device</returns>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			// The declared payload length of 4 must match the four bytes written below.
			MemoryStream stream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable2Command.ENAPI_SET_STD_GATEWAY_ADDRESS, 4));
			byte[] addressBytes = ByteHelper.IpAddressToBytes(this.Address);
			// Exactly four bytes are copied. A shorter array makes Write throw, and any extra
			// bytes are dropped.
			stream.Write(addressBytes, 0, 4);
			return stream.ToArray();
		}
	}
}
