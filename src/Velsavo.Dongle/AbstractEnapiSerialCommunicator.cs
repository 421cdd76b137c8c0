/*
 * Connects to an ENAPI device over a serial transport and turns the bytes it receives into decoded
 * M-Bus frames. Connecting either probes each port the transport reports when the port name is the
 * auto-detect value, or opens the given port after an optional rebind by location info. Received
 * bytes flow from Protocol into the inherited EnapiPacketizer. Its packet event sends wireless and
 * wired data commands to M-Bus decoding and everything else to ACK/NACK handling or query-object
 * response parsing. AwaitAck and ProcessReceivedNonDataPacket share a flag, a wait handle and a
 * command field, so the flag must be set before an expected ACK arrives.
 */
using Velsavo.Mbus.Models;
using Velsavo.Enapi.Models;
using Velsavo.Serial;
using log4net;
using System;
using System.Linq;
using System.Threading.Tasks;
using Velsavo.Enapi;
using System.Threading;
using Velsavo.Enapi.QueryObjects;
using Velsavo.Mbus;

namespace Velsavo.Dongle
{
	public class EnapiSerialCommunicatorConnectedEventArgs : EventArgs
	{
		public SerialConfiguration Configuration { get; set; }
	}

	public class EnapiSerialCommunicatorReboundEventArgs : EventArgs
	{
		public SerialConfiguration Configuration { get; set; }
		public string OldPortName { get; set; }
		public string NewPortName { get; set; }
	}

	public abstract class AbstractEnapiSerialCommunicator : AbstractEnapiCommunicator
	{

		private static readonly ILog Logger = LogManager.GetLogger(typeof(AbstractEnapiSerialCommunicator));

		private AbstractSerialTransport _transport;
		/// <summary>
		/// Remembers requireComms from the last successful connect so ReconnectAsync repeats the
		/// same readiness and version checks.
		/// </summary>
		private bool _connectDidRequireComms;

		public event EventHandler<EnapiSerialCommunicatorConnectedEventArgs> OnConnected;
		public event EventHandler<EnapiSerialCommunicatorReboundEventArgs> OnRebound;

		/// <summary>
		/// When true, a connect to a named port first calls RebindConfigAsync, which may rewrite
		/// config.PortName before the port is opened.
		/// </summary>
		public bool AutoRebindOnConnect { get; protected set; }
		public SerialConfiguration SerialConfig { get; protected set; }
		public EnapiVersion Version { get; protected set; }

		public Velsavo.Enapi.EnapiSerialProtocol Protocol { get; private set; }
		public WmbusPacketizer WmbusPacketizer { get; private set; }
		public MbusPacketizer MbusPacketizer { get; private set; }

		/// <summary>
		/// Protocol data is routed into the packetizer, and the packetizer's packet event drives
		/// all decoding below.
		/// </summary>
		public AbstractEnapiSerialCommunicator(AbstractSerialTransport transport)
		{
			this._transport = transport;
			Protocol = new Velsavo.Enapi.EnapiSerialProtocol(transport);
			Protocol.OnReceivedDataEvent += Protocol_OnReceivedDataEvent;
			EnapiPacketizer.OnReceivedPacketEvent += EnapiPacketizer_OnReceivedPacketEvent;
			WmbusPacketizer = new WmbusPacketizer();
			MbusPacketizer = new MbusPacketizer();
		}

		/// <summary>
		/// The packetizer properties are null afterwards, so the instance must not be used once
		/// disposed.
		/// </summary>
		public override void Dispose()
		{
			Protocol.OnReceivedDataEvent -= Protocol_OnReceivedDataEvent;
			base.Dispose();

			OnConnected = null;
			OnRebound = null;

			WmbusPacketizer.Dispose();
			WmbusPacketizer = null;

			MbusPacketizer.Dispose();
			MbusPacketizer = null;
		}

		/// <summary>
		/// Either returns true or throws, because a failed attempt ends in the exception at the
		/// bottom. The passed config is changed in place: auto-detect writes each probed port name
		/// into it and leaves the last one tried on failure, and rebinding may replace the name.
		/// Errors inside an attempt are logged and the protocol is closed, so probing continues
		/// with the next port.
		/// </summary>
		public virtual async Task<bool> ConnectAsync(SerialConfiguration config, bool requireComms = true)
		{
			Logger.Info("Connecting... " + config);

			if (config.PortName.Equals(SerialConfiguration.AUTO_DETECT))
			{
				Logger.Info("Auto-detecting... ");
				var ports = await _transport.GetAllPorts();
				Logger.Info("Found " + ports.Length + " available serial ports");

				foreach (var port in ports)
				{
					Logger.Info("Attempting port: " + port);

					config.PortName = port.Name;

					try
					{
						//Open/Init
						if (await Protocol.Connect(config))
						{

							// Throwing here reuses the catch below, so a port that opens but does
							// not answer is closed before the next one is tried.
							if (requireComms && await IsReady(1000) == false)
								throw new Exception("ENAPI comm NOT ready");

							Connected = true;
							SerialConfig = config;
							break;
						}

					}
					catch (Exception e)
					{
						Logger.Warn("Failed opening port", e);
						//cleanup when failed
						if (Protocol.Connected)
						{
							Logger.Info("Auto-disconnect/cleanup protocol");
							await Protocol.Disconnect();
						}
					}
				}
			}
			else
			{
				Logger.Info("Attempt to connect to specified config... ");

				if (AutoRebindOnConnect)
					await RebindConfigAsync(config);

				try
				{
					//Open/Init
					if (await Protocol.Connect(config))
					{
						if (requireComms && await IsReady(1000) == false)
							throw new Exception("ENAPI comm NOT ready");

						Connected = true;
						SerialConfig = config;
					}
				}
				catch (Exception e)
				{
					Logger.Warn("Failed opening port", e);
					//cleanup when failed
					if (Protocol.Connected)
					{
						Logger.Info("Auto-disconnect/cleanup protocol");
						await Protocol.Disconnect();
					}
				}

			}

			if (Connected)
			{
				Logger.Info("Great success using config: " + config);

				_connectDidRequireComms = requireComms;

				// With requireComms false no version query is made, so Version keeps whatever it
				// held before, and query packets and response parsing use that value.
				if (requireComms)
					Version = await GetVersion(null);

				if (OnConnected != null)
					OnConnected(this, new EnapiSerialCommunicatorConnectedEventArgs() { Configuration = config });
			}
			else
			{
				Logger.Error("Failed finding any serial port to work with...");
				throw new Exception("Failed finding port");
			}

			return Connected;
		}

		/// <summary>
		/// Returns false and leaves Connected and SerialConfig unchanged if the transport cleanup
		/// throws.
		/// </summary>
		public virtual async Task<bool> DisconnectAsync()
		{
			//Cleanup...
			Logger.Info("Disconnecting...");
			try
			{
				//Only cleanup transport, since protocol opens this!
				await _transport.CleanupTransportAsync();

				SerialConfig = null;
				Connected = false;
				return true;
			}
			catch (Exception e)
			{
				Logger.Warn("Failed closing port", e);
			}
			return false;
		}

		/// <summary>
		/// SerialConfig is copied first because DisconnectAsync clears it. A failing ConnectAsync
		/// throws out of this method rather than returning false.
		/// </summary>
		public async Task<bool> ReconnectAsync()
		{
			Logger.Info("Reconnecting...");
			if (Connected && SerialConfig != null)
			{
				var oldSerialConfig = SerialConfig;
				await DisconnectAsync();
				await ConnectAsync(oldSerialConfig, _connectDidRequireComms);

				return true;
			}
			return false;
		}

		/// <summary>
		/// Uses the first port whose LocationIdentifier equals config.PortLocationInfo and raises
		/// OnRebound only if its name differs. For example, a config for COM3 whose location now
		/// reports as COM5 becomes COM5, with old COM3 and new COM5 in the event. Empty location
		/// info or no match changes nothing.
		/// </summary>
		private async Task<bool> RebindConfigAsync(SerialConfiguration config)
		{
			Logger.Info("Rebind");
			bool didRebind = false;

			if (!string.IsNullOrEmpty(config.PortLocationInfo))
			{
				var ports = await _transport.GetAllPorts();
				var matchingPort = ports.Where(p => p.LocationIdentifier.Equals(config.PortLocationInfo)).FirstOrDefault();
				if (matchingPort != null)
				{
					bool isDifferent = false;
					Logger.Info(string.Format("Found matching part location info: {0}", matchingPort));

					if (!config.PortName.Equals(matchingPort.Name))
					{
						Logger.Info("Different!");
						isDifferent = true;
					}

					if (isDifferent)
					{
						var oldPortName = config.PortName;
						var newPortName = matchingPort.Name;
						config.PortName = matchingPort.Name;
						didRebind = true;

						if (OnRebound != null)
							OnRebound(this, new EnapiSerialCommunicatorReboundEventArgs() { Configuration = config, OldPortName = oldPortName, NewPortName = newPortName });
					}
				}
			}

			return didRebind;
		}

		/// <summary>
		/// Returns true only for an ACK within the timeout. A NACK and a timeout both give false.
		/// An ACK that arrives before AwaitingAckNack is set goes to query-object parsing instead
		/// and is lost here.
		/// </summary>
		public async Task<bool> AwaitAck(uint timeoutMillis = 1000)
		{
			AckNackResponseReceived.Reset();
			AwaitingAckNack = true;
			bool receivedAck = false;

			// After the flag is set, the caller gets an incomplete task back, so it can start
			// waiting, send its command, then await the result. The WaitOne that follows blocks a
			// thread for up to the timeout.
			await Task.Yield();

			if (AckNackResponseReceived.WaitOne(TimeSpan.FromMilliseconds(timeoutMillis)))
			{
				if (AckNackResponseCommand.HasValue && AckNackResponseCommand.Value == EnapiBaseCommand.ENAPI_ACK)
					receivedAck = true;
			}
			else
			{
				Logger.Warn("Awaiting dongle ACK timedout");
			}

			AwaitingAckNack = false;
			AckNackResponseCommand = null;

			return receivedAck;
		}

		/// <summary>
		/// Built with the Version read at connect time.
		/// </summary>
		protected override byte[] GenerateQueryDataObjectsPacket(AbstractEnapiQueryObject[] queryObjects)
		{
			return EnapiPacketizer.GenerateQueryObjectsPayload(Version, queryObjects);
		}

		/// <summary>
		/// Always reports true; exceptions from Protocol.Query propagate to the caller.
		/// </summary>
		protected override async Task<bool> SendQueryDataObjectsPacket(byte[] packetBytes)
		{
			await Protocol.Query(packetBytes);
			return true;
		}

		private void Protocol_OnReceivedDataEvent(object sender, EnapiSerialProtocolReceivedDataEventArgs e)
		{
			EnapiPacketizer.ProcessPacket(e.DataBytes, 0);
		}

		/// <summary>
		/// Both data commands count as handled even when decoding returns null, so a malformed data
		/// frame is never passed to ACK or query handling. Unknown or non-enum command bytes fall
		/// through to non-data handling.
		/// </summary>
		private void EnapiPacketizer_OnReceivedPacketEvent(object sender, EnapiPacketizerReceivedPacketEventArgs e)
		{
			var packet = e.Packet;
			if (packet == null)
				return;

			bool didProcessDataCmd = false;
			var dataCmd = packet.Command.TryGetCommandByteAsEnum<EnapiBaseCommand>();
			if (dataCmd.HasValue)
				switch (dataCmd.Value)
				{
					case EnapiBaseCommand.ENAPI_DATA:
						{
							var dataPacket = ProcessReceivedDataPacket(packet);
							if (dataPacket != null)
							{
								//all data goes...
								ProcessDataPacket(dataPacket, EnapiDataSource.Wireless);
							}
							didProcessDataCmd = true;
						}
						break;
					case EnapiBaseCommand.ENAPI_WIRED_DATA:
						{
							var wiredDataPacket = ProcessReceivedWiredDataPacket(packet);
							if (wiredDataPacket != null)
							{
								//all data goes...
								ProcessDataPacket(wiredDataPacket, EnapiDataSource.Wired);
							}
							didProcessDataCmd = true;
						}
						break;
					default:
						break;
				}

			if (didProcessDataCmd == false)
			{
				ProcessReceivedNonDataPacket(packet);
			}
		}

		/// <summary>
		/// Decoding starts at HeaderLength minus LengthFieldLength. For example, a header of 3
		/// bytes with a 1-byte length field gives offset 2.
		/// </summary>
		private WmbusPacket ProcessReceivedDataPacket(EnapiPacket packet)
		{
			return WmbusPacketizer.ProcessPacket(
				packet.PacketBytes,
				packet.Command.HeaderLength - packet.Command.LengthFieldLength);
		}

		/// <summary>
		/// Wired frames are reshaped into a WmbusPacket by deriving a link header from the long
		/// transport header, the frame length and the C field. A null decode, or a frame without a
		/// long transport header, yields null and no event.
		/// </summary>
		private WmbusPacket ProcessReceivedWiredDataPacket(EnapiPacket packet)
		{
			var mbusPacket = MbusPacketizer.ProcessPacket(
				packet.PacketBytes,
				packet.Command.HeaderLength - packet.Command.LengthFieldLength);

			if (mbusPacket == null)
				return null;

			var mbusTransportHeader = mbusPacket.TransportHeader as MbusLongTransportHeader;
			if (mbusTransportHeader == null)
			{
				Logger.Warn($"Cannot construct link header for wired MBUS packet without a long transport header");
				return null;
			}

			MbusLinkHeader mbusLinkHeader = MbusHelper.DecodeLinkHeader(mbusTransportHeader, Convert.ToUInt32(mbusPacket.PacketBytes.Length), mbusPacket.CField);
			return new WmbusPacket()
			{
				LinkHeader = mbusLinkHeader,
				TransportHeader = mbusPacket.TransportHeader,
				PayloadBytes = mbusPacket.PayloadBytes,
				PacketBytes = mbusPacket.PacketBytes
			};
		}

		/// <summary>
		/// Set only while AwaitAck is waiting. It decides whether ACK/NACK packets are consumed
		/// here or parsed as query responses.
		/// </summary>
		private bool AwaitingAckNack = false;

		/// <summary>
		/// AwaitAck resets this before waiting, so a stale signal from an earlier ACK cannot
		/// satisfy a new wait.
		/// </summary>
		private readonly AutoResetEvent AckNackResponseReceived = new AutoResetEvent(false);
		private EnapiBaseCommand? AckNackResponseCommand = null;

		private void ProcessReceivedNonDataPacket(EnapiPacket packet)
		{
			bool didHandle = false;
			var controlCmd = packet.Command.TryGetCommandByteAsEnum<EnapiBaseCommand>();
			if (controlCmd.HasValue == true && AwaitingAckNack)
			{
				switch (controlCmd.Value)
				{
					case EnapiBaseCommand.ENAPI_ACK:
					case EnapiBaseCommand.ENAPI_NACK:
						AckNackResponseCommand = controlCmd.Value;
						AckNackResponseReceived.Set();

						didHandle = true;
						break;
				}
			}

			if (didHandle == false)
			{
				EnapiPacketizer.ProcessQueryObjectsPayloadResponse(Version, packet.PacketBytes, packet.PacketBytes);
			}
		}

		/// <summary>
		/// LinkHeader.PacketLength marks where the M-Bus frame ends, and any bytes past it are
		/// trailing optional data. The last four of those are RSSI, mode, frame format and
		/// frequency error. For example, 30 packet bytes with PacketLength 26 give 4 extra bytes,
		/// and all four fields decode. With fewer than four extra bytes the fields stay null.
		/// PacketLength 0 drops the packet with no event.
		/// </summary>
		protected virtual void ProcessDataPacket(WmbusPacket packet, EnapiDataSource source)
		{
			if (packet == null)
				return;

			var packetBytes = packet.PacketBytes;
			var linkHeader = packet.LinkHeader;
			var transportHeader = packet.TransportHeader;
			var payloadBytes = packet.PayloadBytes;

			var packetOffset = linkHeader.PacketLength;
			if (packetOffset == 0)
				return;

			//Resize byte[] to hold extra bytes at tail 
			byte[] extraBytes = null;
			var totalLength = Convert.ToUInt32(packetBytes.Length);
			// Guards the unsigned subtraction when the buffer is shorter than PacketLength, which
			// would otherwise wrap to a huge value.
			var remainingLength = totalLength > packetOffset ? totalLength - packetOffset : 0;
			if (remainingLength > 0)
			{
				//Extra optional bytes after mbus packet
				extraBytes = new byte[remainingLength];
				Array.Copy(packetBytes, packetOffset, extraBytes, 0, remainingLength);
			}

			int? rssi = null;
			EnapiMbusModeOutputType? mbusModeOutputType = null;
			EnapiMbusFrameOutputFormat? frameOutputFormat = null;
			int? frequencyError = null;

			if (extraBytes != null && extraBytes.Length > 0)
			{
				//Also strip extra bytes at the end of *raw* packet
				int strippedBytes = 0x00;

				const int OPTIONAL_DATA_TRAILING_RSSI_LENGTH = 1;
				const int OPTIONAL_DATA_TRAILING_MBUS_OUTPUT_MODE_LENGTH = 1;
				const int OPTIONAL_DATA_TRAILING_FRAME_FORMAT_LENGTH = 1;
				const int OPTIONAL_DATA_TRAILING_FREQUENCY_ERROR_LENGTH = 1;

				int trailingOptionalDataLength = OPTIONAL_DATA_TRAILING_RSSI_LENGTH
					+ OPTIONAL_DATA_TRAILING_MBUS_OUTPUT_MODE_LENGTH
					+ OPTIONAL_DATA_TRAILING_FRAME_FORMAT_LENGTH
					+ OPTIONAL_DATA_TRAILING_FREQUENCY_ERROR_LENGTH;

				if (extraBytes.Length >= trailingOptionalDataLength)
				{
					// Read as a signed byte, so 0xB5 gives -75.
					rssi = Convert.ToInt32((sbyte)extraBytes[extraBytes.Length - trailingOptionalDataLength + 0]);

					mbusModeOutputType = (EnapiMbusModeOutputType)extraBytes[extraBytes.Length - trailingOptionalDataLength + 1];
					frameOutputFormat = (EnapiMbusFrameOutputFormat)extraBytes[extraBytes.Length - trailingOptionalDataLength + 2];

					frequencyError = Convert.ToInt32((sbyte)extraBytes[extraBytes.Length - trailingOptionalDataLength + 3]);
					// The signed raw value is scaled and rounded, so raw -2 gives -3173.828125 and
					// then -3174.
					frequencyError = Convert.ToInt32((double?)frequencyError * 1586.9140625);

					strippedBytes += trailingOptionalDataLength;
				}
				else
				{
					Logger.Warn("Not enough extra bytes!");
				}

				if (strippedBytes > 0)
					Array.Resize(ref extraBytes, extraBytes.Length - strippedBytes);
			}

			// Received is stamped with local time at decode. PacketBytes still includes the
			// trailing optional bytes, and RoutingHeader is always null from this path.
			FireReceivedDataEvent(new EnapiCommunicatorReceivedDataEventArgs()
			{
				Received = DateTime.Now,

				Source = source,

				LinkHeader = linkHeader,
				TransportHeader = transportHeader,
				PacketBytes = packetBytes,
				PayloadBytes = payloadBytes,

				RSSI = rssi,
				MbusMode = mbusModeOutputType,
				FrameFormat = frameOutputFormat,
				FrequencyError = frequencyError,
				RoutingHeader = null,
			});
		}

	}
}
