using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Velsavo.Enapi.Models;
using Velsavo.Enapi.Resources;
using Velsavo.Helpers;

namespace Velsavo.Enapi.QueryObjects
{
    /// <summary>
    /// Base query class for query commands in ENAPI_TABLE_C049 that logger must extend.
    ///
    /// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C049
    /// </summary>
    internal abstract class AbstractEnapiSensorRoutingQuery : AbstractEnapiQueryObject
    {
        /// <summary>
        /// Constructor of <see cref="AbstractEnapiSensorRoutingQuery"/> when using the Query/Response
        /// pattern and expecting a response back.
        /// </summary>
        /// <param name="subcommand">ENAPI subcommand of type <see cref="EnapiSensorRoutingSubcommand"/></param>
        /// <param name="meter">request <see cref="EnapiSensorRoutingMeter"/></param>
        internal AbstractEnapiSensorRoutingQuery(EnapiSensorRoutingSubcommand subcommand, EnapiSensorRoutingMeter meter = null)
        {
            this.Subcommand = subcommand;
            this.RequestMeter = meter;
        }

        /// <summary>
        /// The <see cref="EnapiSensorRoutingSubcommand"/> that will affect the Enapi-Device
        /// </summary>
        public EnapiSensorRoutingSubcommand Subcommand { get; protected set; }

        /// <summary>
        /// Request <see cref="EnapiSensorRoutingMeter"/>
        /// </summary>
        public EnapiSensorRoutingMeter RequestMeter { get; protected set; }

        /// <summary>
        /// Response <see cref="EnapiSensorRoutingMeter"/>
        /// </summary>
        public EnapiSensorRoutingMeter[] ResponseMeters { get; protected set; }

        /// <summary>
        /// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
        /// </summary>
        /// <param name="version"></param>
        /// <returns>enapi-datagram to send to Enapi-device</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            byte[] meterBytes = null;
            if (this.RequestMeter != null)
            {
                meterBytes = this.RequestMeter.ToBytes(version);
            }

            // The payload is 1 subcommand byte plus the meter bytes. For example, a 10-byte meter
            // gives a payloadLength of 11. This must match what is written to the stream below, or
            // the header length and the body will disagree.
            uint payloadLength = 0;
            payloadLength += 1; // Size of subcommand

            if (meterBytes != null)
            {
                payloadLength += (uint)meterBytes.Length;
            }


            // The header carries the length, so the length has to be fully computed before this
            // call. The subcommand byte must be written before the meter bytes.
            var stream = this.GenerateRequestMemoryStream(EnapiCommand.Create(EnapiBaseCommand.ENAPI_SENSOR_ROUTING_TABLE, payloadLength));
            stream.WriteByte((byte)this.Subcommand);

            if (meterBytes != null)
            {
                stream.Write(meterBytes, 0, meterBytes.Length);
            }

            return stream.ToArray();
        }

        /// <summary>
        /// Generates <seealso cref="EnapiSensorRoutingMeter"/>s from enapi-response.
        /// </summary>
        /// <param name="version">enapi-version used in Enapi-device to which request was sent</param>
        /// <param name="dataBytes">response bytes recived from <see cref="Enapi"/>-device</param>
        /// <param name="dataBytesOffset">index pointing to response data  section in response bytes (ignoring data before this dataBytesOffset)</param>
        /// <exception cref="Exception">if the input data is not in correct format</exception>
        /// <returns>how many bytes was processed from input</returns>
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            // Validate response command, response length and response data bytes
            this.ValidateResponseData(dataBytes, dataBytesOffset);

            // The length returned by the validation above is not used. The result is counted
            // packet by packet instead.
            uint responseLength = 0;
            var meters = new List<EnapiSensorRoutingMeter>();

            // Parsing stops once 2 or fewer bytes remain, so a trailing 2-byte tail is never read
            // as a packet. If the response has only those bytes, ResponseMeters is empty and 0 is
            // returned.
            while ((dataBytes.Length - dataBytesOffset) > 2)
            {
                var responseCommand = EnapiCommand.Create(dataBytes, dataBytesOffset);
                var responseCommandByte = responseCommand.GetCommandByteAsEnum<EnapiBaseCommand>();

                if (responseCommandByte != EnapiBaseCommand.ENAPI_SENSOR_ROUTING_TABLE_RESPONSE)
                {
                    // The first packet must be a routing table response, or this throws. A
                    // different command after at least one meter ends the list without error, and
                    // that packet is not counted in responseLength.
                    if (meters.Count == 0)
                    {
                        throw new Exception(string.Format(Resources.Enapi.UnexpectedResponseCommand, responseCommand, EnapiBaseCommand.ENAPI_SENSOR_ROUTING_TABLE_RESPONSE));
                    }
                    // else we stop when the list already holds meters
                    break;
                }

                var meter = EnapiSensorRoutingMeter.CreateFromBytes(version, dataBytes, dataBytesOffset + responseCommand.HeaderLength, responseCommand.PayloadLength);
                // A packet that yields no meter is skipped, but its length still advances the
                // offset and the count.
                if (meter != null)
                {
                    meters.Add(meter);
                }

                // Move on in datagram payload index (and for counting how many bytes we have gone through)
                dataBytesOffset += responseCommand.PacketLength;
                // Only consumed routing response packets are counted, never the trailing 2 bytes.
                responseLength += responseCommand.PacketLength;
            }

            this.ResponseMeters = meters.ToArray();

            return responseLength;
        }
    }

    /// <summary>
    /// Base query class for query commands in ENAPI_TABLE_C049 that logger must extend.
    ///
    /// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C049
    /// </summary>
    internal abstract class AbstractMultiEnapiSensorRoutingQuerys : AbstractEnapiSensorRoutingQuery
    {
        /// <summary>
        /// Constructor of <see cref="AbstractMultiEnapiSensorRoutingQuerys"/> when using the Query/Response
        /// pattern and expecting a response back.
        /// </summary>
        /// <param name="subcommand">ENAPI subcommand of type <see cref="EnapiSensorRoutingSubcommand"/></param>
        /// <param name="requestMeter">request <see cref="EnapiSensorRoutingMeter"/></param>
        internal AbstractMultiEnapiSensorRoutingQuerys(EnapiSensorRoutingSubcommand subcommand, EnapiSensorRoutingMeter requestMeter)
            : this(subcommand, new EnapiSensorRoutingMeter[] { requestMeter })
        {
        }

        /// <summary>
        /// Constructor of <see cref="AbstractMultiEnapiSensorRoutingQuerys"/> when using the Query/Response
        /// pattern and expecting a response back.
        /// </summary>
        /// <param name="subcommand">ENAPI subcommand of type <see cref="EnapiSensorRoutingSubcommand"/></param>
        /// <param name="requestMeters">request <see cref="EnapiSensorRoutingMeter"/>s</param>
        /// <param name="maxNbrOfMeters">maximum number of meters that can be read/written in one command</param>
        internal AbstractMultiEnapiSensorRoutingQuerys(EnapiSensorRoutingSubcommand subcommand, EnapiSensorRoutingMeter[] requestMeters, int maxNbrOfMeters = 8) : base(subcommand, null)
        {
            // The base RequestMeter starts as null. GenerateRequest sets it to each meter in turn.
            this.RequestMeters = requestMeters;
            this.MaxNbrOfRequestMeters = maxNbrOfMeters;
        }

        /// <summary>
        /// Request <see cref="EnapiSensorRoutingMeter"/>s
        /// </summary>
        public EnapiSensorRoutingMeter[] RequestMeters { get; protected set; }

        /// <summary>
        /// Maximum number of request <see cref="EnapiSensorRoutingMeter"/>s in one request
        /// </summary>
        public int MaxNbrOfRequestMeters { get; private set; }

        /// <summary>
        /// The number of request meters that can fit in one request
        /// Used to optimize the while loop 
        /// </summary>
        public int NbrOfRequestMetersUsed { get; private set; }

        /// <summary>
        /// Generates request bytes that shall be sent in enapi-datagram to Enapi-device.
        /// </summary>
        /// <param name="version"></param>
        /// <returns>enapi-datagram to send to Enapi-device</returns>
        internal override byte[] GenerateRequest(EnapiVersion version)
        {
            // A null or empty list throws before any bytes are built.
            if (this.RequestMeters == null || this.RequestMeters.Length == 0)
            {
                throw new Exception(Resources.Enapi.MissingMeters);
            }

            var requestMemoryStream = new MemoryStream();

			// Only the first MaxNbrOfRequestMeters meters go into one datagram, and the rest are
			// not sent. For example, 20 meters with the default of 8 produce 8 packets, and
			// NbrOfRequestMetersUsed becomes 8.
			for (int i = 0; i < this.RequestMeters.Length && i < this.MaxNbrOfRequestMeters; i++)
			{
				var meter = this.RequestMeters[i];
				// This overwrites Index on the caller's own meter object before it is serialized.
				meter.Index = EnapiSensorRoutingMeter.INDEX_UNUSED;
				this.RequestMeter = meter;
				// Each meter becomes a complete command packet (header, subcommand and meter). The
				// packets are concatenated into one datagram.
				var meterBytes = base.GenerateRequest(version);
				if (meterBytes != null)
				{
					requestMemoryStream.Write(meterBytes, 0, meterBytes.Length);
				}
				else
				{
					throw new Exception(Resources.Enapi.InvalidMeterDataGenerated);
				}
				this.NbrOfRequestMetersUsed++;
			}

			// The empty list was already rejected above, so this only triggers when
			// MaxNbrOfRequestMeters is 0 or negative.
			if (this.NbrOfRequestMetersUsed == 0)
			{
				throw new Exception("No meters used by request");
			}

			return requestMemoryStream.ToArray();
        }
    }

    /// <summary>
    /// Query class for query commands in ENAPI_TABLE_C049 that shall create.
    ///
    /// Sends in ByteArray representing Request table 2001 - Sensor Routing Table add Single slot
    /// Recieves in the ByteArray respons: Sensor Routing Table Single slot
    ///
    /// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
    /// 
    /// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C049
    /// </summary>
    internal class AddEnapiSensorRoutingMeters : AbstractMultiEnapiSensorRoutingQuerys
    {
        /// <summary>
        /// Constructor of Add Metereing Slot when using the Query/Response pattern and expecting a response back.
        /// </summary>
        /// <param name="meters">Metering Slot Id to add to Enapi-Device</param>
        internal AddEnapiSensorRoutingMeters(EnapiSensorRoutingMeter[] meters) : base(EnapiSensorRoutingSubcommand.ADD, meters) { /* Empty*/ }
    }

    /// <summary>
    /// Query class for query commands in ENAPI_TABLE_C049 that shall read.
    ///
    /// Sends in ByteArray representing Request table 2002 - Sensor Routing Table read single slot
    /// Recieves in the ByteArray respons: Sensor Routing Table Single slot
    ///
    /// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
    /// 
    /// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C049
    /// </summary>
    internal class GetEnapiSensorRoutingMeters : AbstractEnapiSensorRoutingQuery
    {
        /// <summary>
        /// Constructor of Read Metereing Slot when using the Query/Response pattern and expecting a response back.
        /// </summary>
        /// <param name="index">Metering Slot Id to read from Enapi-Device</param>
        internal GetEnapiSensorRoutingMeters(ushort index) : base(EnapiSensorRoutingSubcommand.GET, new EnapiSensorRoutingMeter(index)) { /* Empty*/ }
    }

    /// <summary>
    /// Query class for query commands in ENAPI_TABLE_C049 that shall remove.
    ///
    /// Sends in ByteArray representing Request - Sensor Routing Table delete Single slot
    /// Recieves in the ByteArray respons: Sensor Routing Table Single slot
    ///
    /// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
    /// 
    /// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C049
    /// </summary>
    internal class DeleteEnapiSensorRoutingMeters : AbstractMultiEnapiSensorRoutingQuerys
    {
        /// <summary>
        /// Constructor of Delete Metereing Slot when using the Query/Response pattern and expecting a response back.
        /// </summary>
        /// <param name="meters">Metering Slot Ids to delete from Enapi-Device</param>
        internal DeleteEnapiSensorRoutingMeters(EnapiSensorRoutingMeter[] meters) : base(EnapiSensorRoutingSubcommand.DELETE, meters) { /* Empty*/ }
    }

    /// <summary>
    /// Query class for query commands in ENAPI_TABLE_C048 that shall delete all.
    /// 
    /// Sends in ByteArray representing Request table 2003 - Delete all Metering Slots
    /// Recieves in the ByteArray respons: Sensor Routing Table used slots
    /// 
    /// For <seealso cref="EnapiVersion"/> 11.3.068 or greater
    /// 
    /// @see ENAPI_Programming_manual section 3.5.2 ENAPI table C048
    /// </summary>
    internal class DeleteAllEnapiSensorRoutingMeters : AbstractEnapiSensorRoutingQuery
    {
        /// <summary>
        /// Constructor of <see cref="DeleteAllEnapiSensorRoutingMeters"/> when using the Query/Response
        /// pattern and expecting a response back.
        /// </summary>
        internal DeleteAllEnapiSensorRoutingMeters() : base(EnapiSensorRoutingSubcommand.DELETE_ALL) { /* Empty*/ }

        /// <summary>
        /// Checks from enapi-response that no sensor routing slots are used anymore.
        /// </summary>
        /// <param name="version">enapi-version used in Enapi-device to which request was sent</param>
        /// <param name="dataBytes">response bytes recived from <see cref="Enapi"/>-device</param>
        /// <param name="dataBytesOffset">index pointing to response data  section in response bytes (ignoring data before this dataBytesOffset)</param>
        /// <exception cref="Exception">if the input data is not in correct format</exception>
        /// <returns>how many bytes was processed from input</returns>
        internal override uint ProcessResponse(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset)
        {
            uint beginOfPayloadOffset;
            // The reply is expected as ENAPI_USED_SENSOR_ROUTING_SLOTS with at least a 2-byte
            // payload.
            uint responseLength = this.ValidateResponseData(dataBytes, dataBytesOffset, EnapiCommand.Create(EnapiBaseCommand.ENAPI_USED_SENSOR_ROUTING_SLOTS), out beginOfPayloadOffset, 2);

            var slotsBeforeDeletion = ByteHelper.BytesToUnsignedShort(dataBytes, beginOfPayloadOffset, true);
            // Any non-zero slot count means entries remain, and the delete-all is reported as
            // failed.
            if (slotsBeforeDeletion != 0)
            {
                throw new Exception(Resources.Enapi.FailedRemovingAllSensorRoutingMeters);
            }

            return responseLength;
        }
    }
}
