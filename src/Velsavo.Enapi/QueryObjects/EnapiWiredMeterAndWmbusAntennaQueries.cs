/*
 * Request and response handlers for wired-meter settings (data UART switch, response time, M-Bus
 * search status), the wired sensor routing table and the wM-Bus antenna choice. Each Get class
 * sends a header-only request and reads the reply payload into a property. Each Set subclass
 * stores its value in the constructor and sends it as a one-byte payload. It inherits the Get
 * parser, so its reply is validated with the Get command and overwrites the stored value. Routing
 * queries send a subcommand byte plus optional meter bytes, and parse replies that list meters as
 * consecutive response packets. The multi-meter variant joins several single requests into one
 * buffer.
 */
using Velsavo.Enapi.Models;
using Velsavo.Enapi.Resources;
using Velsavo.Helpers;
using System;
using System.IO;

namespace Velsavo.Enapi.QueryObjects
{
	internal class GetEnapiWiredDataUart : AbstractEnapiQueryObject
	{
		public bool Enabled { get; protected set; }

		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_WIRED_DATA_UART)).ToArray();
		}

		internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
		{
			const uint MinResponsePayloadLen = 1;
			// At least one payload byte is required, and responseOffset is where the value is
			// read.
			var retval = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_WIRED_DATA_UART), out var responseOffset, MinResponsePayloadLen);

			// Any nonzero byte reads as enabled, while the Set request writes 1 or 0.
			Enabled = Convert.ToBoolean(dataBytes[responseOffset + 0]);

			return retval;
		}
	}

	internal class SetEnapiWiredDataUart : GetEnapiWiredDataUart
	{
		internal SetEnapiWiredDataUart(bool enabled)
		{
			Enabled = enabled;
		}

		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			var requestMemoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SET_WIRED_DATA_UART, 1));
			requestMemoryStream.WriteByte(Convert.ToByte(Enabled));

			return requestMemoryStream.ToArray();
		}
	}

	internal class GetEnapiWiredResponseTime : AbstractEnapiQueryObject
	{
		/// <summary>
		/// Held as a single byte, so 0 to 255 seconds.
		/// </summary>
		public byte Seconds { get; protected set; }

		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_WIRED_RESPONSE_TIME)).ToArray();
		}

		internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
		{
			const uint MinResponsePayloadLen = 1;
			var retval = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_WIRED_RESPONSE_TIME), out var responseOffset, MinResponsePayloadLen);

			Seconds = dataBytes[responseOffset + 0];

			return retval;
		}
	}

	internal class SetEnapiWiredResponseTime : GetEnapiWiredResponseTime
	{
		internal SetEnapiWiredResponseTime(byte seconds)
		{
			Seconds = seconds;
		}

		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			var requestMemoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SET_WIRED_RESPONSE_TIME, 1));
			requestMemoryStream.WriteByte(Seconds);

			return requestMemoryStream.ToArray();
		}
	}

	internal class GetEnapiWiredMeterRoutingUsedSlots : AbstractEnapiQueryObject
	{
		public uint NbrOfUsedSlots { get; protected set; }

		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_USED_WIRED_SENSOR_ROUTING_SLOTS)).ToArray();
		}

		internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
		{
			// At least two payload bytes are required for the count.
			var retval = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_USED_WIRED_SENSOR_ROUTING_SLOTS), out var responseOffset, 2);

			// The two-byte count from the reply payload is widened to uint.
			NbrOfUsedSlots = Convert.ToUInt32(ByteHelper.BytesToUnsignedShort(dataBytes, responseOffset));

			return retval;
		}
	}

	/// <summary>
	/// Base for routing-table commands. RequestMeter is optional, and only ProcessResponse fills
	/// ResponseMeters.
	/// </summary>
	internal abstract class AbstractEnapiWiredSensorRoutingQuery : AbstractEnapiQueryObject
	{
		public EnapiWiredMeterRoutingSubcommand Subcommand { get; protected set; }

		public EnapiWiredMeterRouting RequestMeter { get; protected set; }
		public EnapiWiredMeterRouting[] ResponseMeters { get; protected set; }

		internal AbstractEnapiWiredSensorRoutingQuery(EnapiWiredMeterRoutingSubcommand subcommand, EnapiWiredMeterRouting meter = null)
		{
			Subcommand = subcommand;
			RequestMeter = meter;
		}

		/// <summary>
		/// The payload is one subcommand byte plus the meter's bytes. Example: 10 meter bytes give
		/// PayloadLength 11. Table 3 has a one-byte prefix and an 8-bit field, so HeaderLength is 3
		/// and the length byte carries 14.
		/// </summary>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			var meterBytes = RequestMeter?.ToBytes(version);

			uint payloadLength = 0;
			payloadLength += 1;
			if (meterBytes != null)
			{
				payloadLength += (uint)meterBytes.Length;
			}

			var requestMemoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_WIRED_SENSOR_ROUTING_TABLE, payloadLength));
			requestMemoryStream.WriteByte((byte)Subcommand);
			if (meterBytes != null)
			{
				requestMemoryStream.Write(meterBytes, 0, meterBytes.Length);
			}

			return requestMemoryStream.ToArray();
		}

		/// <summary>
		/// Walks consecutive response packets until two or fewer bytes remain. Each is parsed as
		/// its own EnapiCommand, and its length field sets how far to advance.
		/// </summary>
		internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
		{
			ValidateResponseData(dataBytes, dataBytesOffset);

			// Counts only the bytes of consumed packets. The trailing bytes, and any packet after
			// an unexpected one, are not included.
			uint responseOffset = 0;
			var meters = new System.Collections.Generic.List<EnapiWiredMeterRouting>();
			while (dataBytes.Length - dataBytesOffset > 2) //The meter-list is terminated by a 2-byte terminator
			{
				var enapiCommand = EnapiCommand.Create(dataBytes, dataBytesOffset);
				// Null for any command outside table 3, which the check below treats as
				// unexpected.
				var enapiCommandByte = enapiCommand.TryGetCommandByteAsEnum<EnapiExtentionTable3Command>();
				//For EnapiWiredMeterRoutingSubcommand.GET the response-list contain 0 or 1 meters
				//For EnapiWiredMeterRoutingSubcommand.FIND/FIND_NEXT the response-list contains multple meters

				if (enapiCommandByte != EnapiExtentionTable3Command.ENAPI_WIRED_SENSOR_ROUTING_TABLE_RESPONSE)
				{
					// An unexpected first packet is an error, but after at least one meter it ends
					// the list.
					if (meters.Count == 0)
					{
						throw new Exception(string.Format(Resources.Enapi.UnexpectedResponseCommand, enapiCommand, EnapiExtentionTable3Command.ENAPI_WIRED_SENSOR_ROUTING_TABLE_RESPONSE));
					}
					else
					{
						break;//Unexpected command (FIND/FIND_NEXT response meters returned)
					}
				}

				// The meter is parsed from the payload only, starting after the header. A null
				// result is dropped, but its packet is still skipped.
				var meter = EnapiWiredMeterRouting.CreateFromBytes(version, dataBytes, dataBytesOffset + enapiCommand.HeaderLength, enapiCommand.PayloadLength);
				if (meter != null)
				{
					meters.Add(meter);
				}

				dataBytesOffset += enapiCommand.PacketLength;
				responseOffset += enapiCommand.PacketLength;
			}
			ResponseMeters = meters.ToArray();

			return responseOffset;
		}
	}

	/// <summary>
	/// Sends the same subcommand once per meter, one packet each, up to MaxNbrOfRequestMeters
	/// (default 8).
	/// </summary>
	internal abstract class AbstractMultiEnapiWiredSensorRoutingQuerys : AbstractEnapiWiredSensorRoutingQuery
	{
		public EnapiWiredMeterRouting[] RequestMeters { get; protected set; }
		public int MaxNbrOfRequestMeters { get; private set; }
		public int NbrOfRequestMetersUsed { get; private set; }

		/// <summary>
		/// A single meter is wrapped in a one-element array.
		/// </summary>
		internal AbstractMultiEnapiWiredSensorRoutingQuerys(EnapiWiredMeterRoutingSubcommand subcommand, EnapiWiredMeterRouting requestMeter)
			: this(subcommand, new EnapiWiredMeterRouting[] { requestMeter }) { }
		internal AbstractMultiEnapiWiredSensorRoutingQuerys(EnapiWiredMeterRoutingSubcommand subcommand, EnapiWiredMeterRouting[] requestMeters, int maxNbrOfMeters = 8)
			: base(subcommand)
		{
			RequestMeters = requestMeters;
			MaxNbrOfRequestMeters = maxNbrOfMeters;
		}

		/// <summary>
		/// Reuses the single-meter builder by setting RequestMeter before each call. Example: 10
		/// meters with the default cap produce 8 packets back to back and NbrOfRequestMetersUsed 8,
		/// leaving the other 2 out.
		/// </summary>
		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			if (RequestMeters == null || RequestMeters.Length == 0) { throw new Exception(Resources.Enapi.MissingMeters); }

			MemoryStream requestMemoryStream = new MemoryStream();
			for (int i = 0; i < RequestMeters.Length && i < MaxNbrOfRequestMeters; i++)
			{
				var meter = RequestMeters[i];
				// This changes the Index on the meter objects held in the caller's array.
				meter.Index = EnapiWiredMeterRouting.INDEX_UNUSED; //The devices assign the meter-index
				RequestMeter = meter;

				var partRequest = base.GenerateRequest(version);
				if (partRequest != null)
				{
					requestMemoryStream.Write(partRequest, 0, partRequest.Length);
				}
				else
				{
					throw new Exception(Resources.Enapi.InvalidMeterDataGenerated);
				}
				NbrOfRequestMetersUsed++;
			}

			// With a non-empty array, this is reached only when MaxNbrOfRequestMeters is zero or
			// less.
			if (NbrOfRequestMetersUsed == 0)
			{
				throw new Exception("No meters used by request");
			}

			return requestMemoryStream.ToArray();
		}
	}

	internal class GetEnapiWiredMeterRoutings : AbstractEnapiWiredSensorRoutingQuery
	{
		/// <summary>
		/// The request meter carries only the index to look up.
		/// </summary>
		internal GetEnapiWiredMeterRoutings(ushort index) : base(EnapiWiredMeterRoutingSubcommand.GET, new EnapiWiredMeterRouting(index)) { }
	}

	internal class DeleteEnapiWiredMeterRoutings : AbstractMultiEnapiWiredSensorRoutingQuerys
	{
		internal DeleteEnapiWiredMeterRoutings(EnapiWiredMeterRouting[] meters) : base(EnapiWiredMeterRoutingSubcommand.DELETE, meters) { }
	}

	internal class DeleteAllEnapiWiredMeterRoutings : AbstractEnapiWiredSensorRoutingQuery
	{
		internal DeleteAllEnapiWiredMeterRoutings() : base(EnapiWiredMeterRoutingSubcommand.DELETE_ALL) { }

		/// <summary>
		/// The reply uses the used-slots command with a two-byte payload rather than routing-table
		/// response packets, so the list parsing is replaced.
		/// </summary>
		internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
		{
			var retval = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_USED_WIRED_SENSOR_ROUTING_SLOTS), out var responseOffset, 2);

			if (ByteHelper.BytesToUnsignedShort(dataBytes, responseOffset) != 0) //The device returns the nbr of routing-table items after the operation (0 = OK...)...
			{
				throw new Exception(Resources.Enapi.FailedRemovingAllSensorRoutingMeters);
			}

			return retval;
		}
	}

	internal class GetEnapiWiredMeterSearchStatus : AbstractEnapiQueryObject
	{
		public EnapiWiredMeterSearchStatus SearchStatus { get; protected set; }

		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_START_MBUS_SEARCH)).ToArray();
		}

		internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
		{
			const uint MinResponsePayloadLen = 1;
			var retval = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_GET_START_MBUS_SEARCH), out var responseOffset, MinResponsePayloadLen);

			// Cast without a range check, so a byte outside the enum is stored as an unnamed
			// value.
			SearchStatus = (EnapiWiredMeterSearchStatus)dataBytes[responseOffset + 0];

			return retval;
		}
	}

	internal class SetEnapiWiredMeterSearchStatus : GetEnapiWiredMeterSearchStatus
	{
		internal SetEnapiWiredMeterSearchStatus(EnapiWiredMeterSearchStatus status)
		{
			SearchStatus = status;
		}

		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			var requestMemoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiExtentionTable3Command.ENAPI_SET_START_MBUS_SEARCH, 1));
			requestMemoryStream.WriteByte((byte)SearchStatus);

			return requestMemoryStream.ToArray();
		}
	}

	internal class GetEnapiWmbusAntenna : AbstractEnapiQueryObject
	{
		public EnapiWmbusAntenna WmbusAntenna { get; protected set; }

		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			// A base command, so the header has no prefix and an 8-bit length field.
			return GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_WMBUS_ANTENNA)).ToArray();
		}

		internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
		{
			//VALIDATION
			const uint minResponsePayloadLen = 1;
			var retval = ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_WMBUS_ANTENNA), out var responseOffset, minResponsePayloadLen);

			// Only the low two bits are kept, so a reply byte 0x06 becomes 2.
			WmbusAntenna = (EnapiWmbusAntenna)(dataBytes[responseOffset + 0] & 0x03);

			return retval;
		}
	}

	internal class SetEnapiWmbusAntenna : GetEnapiWmbusAntenna
	{
		internal SetEnapiWmbusAntenna(EnapiWmbusAntenna antenna)
		{
			WmbusAntenna = antenna;
		}

		internal override byte[] GenerateRequest(EnapiVersion version)
		{
			// Writes the enum byte as is, without the 0x03 mask used when reading.
			var requestMemoryStream = GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SET_WMBUS_ANTENNA, 1));
			requestMemoryStream.WriteByte((byte)WmbusAntenna);

			return requestMemoryStream.ToArray();
		}
	}
}
