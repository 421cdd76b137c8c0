/*
 * Adds an index check to enAPI response validation for queries about one numbered entry.
 * Subclasses write the index set at construction into their requests. After the base checks pass,
 * the first payload byte of the response must equal that index, or an exception is thrown.
 */
using System;
using Velsavo.Enapi.Models;
using Velsavo.Enapi.Resources;

namespace Velsavo.Enapi.QueryObjects
{
	/// <summary>
	/// Base class for indexed, enAPI queried, objects.
	/// </summary>
	internal abstract class AbstractEnapiQueryIndexedObject : AbstractEnapiQueryObject
	{
		public byte Index { get; protected set; }

		/// <summary>
		/// Abstract constructor handling index value
		/// </summary>
		internal AbstractEnapiQueryIndexedObject(byte index)
		{
			Index = index;
		}

		
		protected override UInt32 ValidateResponseData(byte[] dataBytes, UInt32 dataBytesOffset, EnapiCommand expectedCommand, out uint payloadOffset, out uint payloadLength, UInt32? minPayloadLength=null)
		{
			UInt32 bytesProcessed = base.ValidateResponseData(dataBytes, dataBytesOffset, expectedCommand, out payloadOffset, out payloadLength, minPayloadLength);

			// Keeps the index read below from running past the end of the buffer.
			if (payloadOffset >= dataBytes.Length) throw new Exception(Resources.Enapi.DataPacketTooShort);
			var responeIndex = dataBytes[payloadOffset];

			if (responeIndex != Index) throw new Exception(String.Format(Resources.Enapi.ResponseIndexMissmatch, responeIndex, Index));

			return bytesProcessed;
		}
	}
}
