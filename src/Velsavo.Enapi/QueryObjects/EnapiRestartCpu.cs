using System;
using System.IO;
using System.Linq;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi.QueryObjects
{
	/// <summary>
	/// Query class for query commands in ENAPI_TABLE_C240 that shall restart CPU.
	///
	/// Sends in ByteArray representing Request table 111110 - Reset on ERROR
	/// Recieves in the ByteArray respons: Response
	///
	/// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
	/// 
	/// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C240
	/// </summary>
	internal class EnapiRestartCpu : AbstractEnapiQueryObject
	{
		/// <summary>
		/// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
		/// </summary>
		/// <param name="version"></param>
		/// <returns>enapi-datagram to send to Enapi-device</returns>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			// The request holds only the restart command, with no data section after it.
			return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_RESTART_CPU)).ToArray();
		}

		/// <summary>
		/// Validates the restart response.
		/// </summary>
		/// <param name="version">enapi-version used in Enapi-device to which request was sent</param>
		/// <param name="dataBytes">response bytes recived from <see cref="Enapi"/>-device</param>
		/// <param name="dataBytesOffset">index pointing to response data  section in response bytes (ignoring data before this dataBytesOffset)</param>
		/// <exception cref="Exception">if the input data is not in correct format</exception>
		/// <returns>how many bytes was processed from input</returns>
		internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
		{
			// The response is checked against the same restart command that GenerateRequest
			// builds, so a change to the command in one method must be made in the other too. The
			// processed-byte count returned to the caller is whatever ValidateResponseData
			// reports.
			return this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_RESTART_CPU), 2);
		}
	}
}
