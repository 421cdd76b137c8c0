/*
 * Connects to an MQTT broker and moves packets between it and the M-Bus, wireless M-Bus and ENAPI
 * packet layers. Connect sets up TLS and client options, connects, subscribes to the configured
 * receive topics and only then attaches the message handler. Incoming messages are sorted by
 * topic: DATA, INDICATION and EXTENSION payloads are walked as back-to-back M-Bus packets, and
 * RESPONSE payloads go straight to the wireless M-Bus packetizer. Each M-Bus packet event then
 * runs alone under a one-slot semaphore and either raises OnDeviceConnected or turns bridge and
 * repeater data records into a received-data event. Outgoing ENAPI queries are wrapped as wireless
 * M-Bus SND-UD packets and published on the CONFIG topic. Configuration is shared state: it is set
 * after subscribing, cleared on disconnect, and both receiving and publishing do nothing while it
 * is null.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

using Velsavo.Enapi;
using Velsavo.Enapi.Models;
using Velsavo.Enapi.QueryObjects;
using Velsavo.Helpers;
using Velsavo.Mbus;
using Velsavo.Mbus.Models;
using Velsavo.Mbus.Models.Datarecords;
using Velsavo.Mqtt.Resources;

using log4net;

using MQTTnet;
using MQTTnet.Formatter;
using MQTTnet.Protocol;
using MQTTnet.Packets;

namespace Velsavo.Mqtt
{
	/// <summary>
	/// Wires its M-Bus and wireless M-Bus packetizers to the base ENAPI packetizer, and uses MQTT
	/// as the transport for the base query methods.
	/// </summary>
	public class EnapiMqttCommunicator : AbstractEnapiCommunicator
	{
		#region Constants / Private members

		/// <summary>
		/// Log
		/// </summary>
		private static readonly ILog            Logger                                  = LogManager.GetLogger(typeof(EnapiMqttCommunicator));

		#endregion

		#region Public events

		/// <summary>
		/// Raised only from packets with C-field 0x47 that carry a long transport header; the
		/// arguments are copied from that header.
		/// </summary>
		public event EventHandler<EnapiMqttDeviceConnectedEventArgs>        OnDeviceConnected;

		#endregion

		#region Public properties

		/// <summary>
		/// Set by ResubscribeToConfigurationTopics once subscribing finishes and set to null on
		/// disconnect; while null, incoming messages are logged and dropped, and publishing is
		/// skipped.
		/// </summary>
		private MqttConfiguration               Configuration                           { get; set; }
		private IMqttClient                     Client                                  { get; set; }
		/// <summary>
		/// Created on each successful Connect; ResubscribeToConfigurationTopics unsubscribes every
		/// entry before it subscribes the new set, so it must not be called before Connect has
		/// created the list and the client.
		/// </summary>
		private List<MqttTopicFilter>           SubscribedTopics                        { get; set; }
		/// <summary>
		/// Filled from version responses whose CPU index is 0 or missing; it is passed to query
		/// building and response parsing, and checked by the wireless container length adjustment.
		/// </summary>
		public EnapiVersion                     Version                                 { get; internal set; }

		public MbusPacketizer                   MbusPacketizer                          { get; set; }
		public WmbusPacketizer                  WmbusPacketizer                         { get; set; }

		#endregion

		#region Private hardware specific helpers

		/// <summary>
		/// One slot, so only one M-Bus packet handler runs at a time, even when packets come in
		/// from several MQTT callbacks at once.
		/// </summary>
		private readonly Semaphore              ProcessingReceiveMbusPacket             = new Semaphore(1, 1);

		#endregion

		#region Construction/Destruction

		public EnapiMqttCommunicator()
			: base()
		{
			/*
			 * Setup MBUS packetizer
			 */
			MbusPacketizer                  = new MbusPacketizer();
			// MbusPacketizer receives the M-Bus packets from the DATA, INDICATION and EXTENSION
			// topics.
			MbusPacketizer.OnReceivedPacketEvent                        += MbusPacketizer_OnReceivedPacketEvent;
			// EnapiPacketizer comes from the base class; only its ENAPI_DATA packets and its
			// version responses are handled here.
			this.EnapiPacketizer.OnReceivedPacketEvent                  += EnapiPacketizer_OnReceivedPacketEvent;
			this.EnapiPacketizer.OnReceivedResponseVersionEvent         += EnapiPacketizer_OnReceivedResponseVersionEvent;

			/*
			 * Setup WMBUS packetizer
			 */
			WmbusPacketizer                 = new WmbusPacketizer();
			// Wireless M-Bus packets end up as query-object responses, whether they came from the
			// RESPONSE topic or from ENAPI data.
			WmbusPacketizer.OnReceivedPacketEvent                       += WmbusPacketizer_OnReceivedPacketEvent;
			}

		/// <summary>
		/// Releases the base class first, then drops every OnDeviceConnected subscriber and
		/// disposes both packetizers. The properties are set to null afterwards, so this instance
		/// cannot be used again.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			OnDeviceConnected                       = null;

			MbusPacketizer.Dispose();
			MbusPacketizer                          = null;

			WmbusPacketizer.Dispose();
			WmbusPacketizer                         = null;
		}

		#endregion

		#region Event handling: Connect/Disconnect/Subscribe

		/// <summary>
		/// Each call builds a new client and throws if the connection does not come up. A
		/// certificate that fails to load is rethrown as an exception that wraps the original. On
		/// success it returns true after the topics are subscribed.
		/// </summary>
		public async Task<bool> Connect(MqttConfiguration config)
		{
			Logger.Info($"Connecting: {config?.ToString()}");

			// A fresh GUID gives each connection its own client id; with a clean session, no
			// broker-side session from an earlier connection is resumed.
			var mqttClientId                            = Guid.NewGuid().ToString();

			/*
			 * Set TLS options
			 */
			var tlsOptions                              = new MqttClientTlsOptions();
			
			// Set even when TLS is off; NONE maps to SslProtocols.None, which lets the operating
			// system pick the protocol.
			tlsOptions.SslProtocol                      = GetSslProtocolFromMqttConfiguration(config.Tls);

			MqttClientOptions mqttClientOptions;

			// Any TLS choice other than NONE turns TLS on; the client certificate and strict
			// validation are added only when a PFX file is configured.
			if (config.Tls != MqttConfigurationTls.NONE)
			{
				Logger.Info($"Setup TLS options for {config.Tls.ToString()}");

				tlsOptions.UseTls                           = true;

				/*
				 * Load PFX certificate for TLS if specified in the configuration
				 */
				X509Certificate2 pfxCertificate             = null;

				// With no PFX file, TLS is on but no client certificate or validation handler is
				// set, so the library's default server validation applies.
				if (!string.IsNullOrEmpty(config.CertificatePfxFile))
				{
					Logger.Info($"Found PFX certificate file: {config.CertificatePfxFile}");

					try
					{
						/*
						 * Load the PFX certificate
						 */
						pfxCertificate                              = new X509Certificate2(config.CertificatePfxFile, config.CertificatePfxPassword);
						// The closure hands back the same loaded certificate every time the TLS
						// layer asks for a client certificate. The validation handler that follows
						// accepts the server only when there are no SSL policy errors.
						tlsOptions.CertificateSelectionHandler      = (args) => { return pfxCertificate; };

						/*
						 * Setup handler that validates the server cert
						 */
						tlsOptions.CertificateValidationHandler 	= (args) => { return args.SslPolicyErrors == SslPolicyErrors.None; };

						/*
						 * SSL-options
						 */
						tlsOptions.IgnoreCertificateChainErrors     = false;
						// Together with the validation handler, chain, revocation and
						// untrusted-root problems are not ignored.
						tlsOptions.IgnoreCertificateRevocationErrors = false;
						tlsOptions.AllowUntrustedCertificates       = false;
					}
					catch (Exception ex)
					{
						// Any failure while loading the PFX aborts Connect before a client is
						// created; the original exception is kept as the inner exception.
						throw new Exception($"Failed setting up / parsing PFX certificate: {ex.Message}", ex);
					}
				}
			}
			else
			{
				tlsOptions.UseTls                           = false;
			}

			/*
			 * Build options
			 */
			mqttClientOptions                           = new MqttClientOptionsBuilder()
				.WithClientId(mqttClientId)
				.WithTcpServer(config.Host, config.Port)
				.WithTlsOptions(tlsOptions)
				.WithCredentials(config.Username, config.Password)
				.WithCleanSession(true)
				.WithKeepAlivePeriod(TimeSpan.FromSeconds(120))
				.Build();

			/*
			 * Setup client
			 */
			Client                                      = new MQTTnet.MqttClientFactory().CreateMqttClient();
			// Attached to each new client before connecting, so the disconnect handler also clears
			// Configuration if the link drops during the subscribe step.
			Client.DisconnectedAsync                    += Client_DisconnectedAsync;

			await Client.ConnectAsync(mqttClientOptions, CancellationToken.None);

			// If the client does not report connected, Connected is set to false and Connect
			// throws instead of returning false.
			if (Client.IsConnected)
			{
				Logger.Info($"Great success using config: {config?.ToString()}");

				/*
				 * Store configuration
				 */
				SubscribedTopics                        = new List<MqttTopicFilter>();
				// Subscribing happens before the message handler is attached, and this call sets
				// Configuration; anything that arrives before the handler is attached is not
				// processed.
				await ResubscribeToConfigurationTopics(config);

				/*
				 * Setup message-receive-handler
				 */
				Client.ApplicationMessageReceivedAsync      += Client_ApplicationMessageReceivedAsync;

				this.Connected                              = true;
			}
			else
			{
				this.Connected                              = false;

				throw new Exception(Resources.Mqtt.FailedConnectingToMqttServer);
			}

			return this.Connected;
		}

		/// <summary>
		/// TLS1_0 through TLS1_3 map to the matching SslProtocols values; NONE and any other value
		/// fall through to SslProtocols.None.
		/// </summary>
		private SslProtocols GetSslProtocolFromMqttConfiguration(MqttConfigurationTls mqttConfigurationTls)
		{
			switch (mqttConfigurationTls)
			{
				case MqttConfigurationTls.TLS1_0:
					return SslProtocols.Tls;

				case MqttConfigurationTls.TLS1_1:
					return SslProtocols.Tls11;

				case MqttConfigurationTls.TLS1_2:
					return SslProtocols.Tls12;

				case MqttConfigurationTls.TLS1_3:
					return SslProtocols.Tls13;
			}

			return SslProtocols.None;
		}

		/// <summary>
		/// Clears Configuration and Connected, so later messages are ignored and publishes are
		/// skipped until Connect runs again. Task.Yield makes the handler finish asynchronously.
		/// </summary>
		private async Task Client_DisconnectedAsync(MqttClientDisconnectedEventArgs arg)
		{
			Logger.Info($"Client DisconnectedAsync, reason: {arg.ReasonString}");

            await Task.Yield();

			Configuration                               = null;
			this.Connected                              = false;
		}

		/// <summary>
		/// Unsubscribes the previous topics one at a time, then subscribes each non-empty DATA,
		/// RESPONSE, INDICATION and EXTENSION topic at the configured QoS. CONFIG is only published
		/// to and is never subscribed. It always returns true; an error from the client propagates.
		/// </summary>
		public async Task<bool> ResubscribeToConfigurationTopics(MqttConfiguration configuration)
		{
			Logger.Info($"ResubscribeToConfigurationTopics...");

			/*
			 * Unsubscribe from prev topics if any
			 */
			if (SubscribedTopics?.Count > 0)
			{
				// Copied into an array before the unsubscribe calls, then the list is cleared;
				// topics that were empty are never in the list, so they are never unsubscribed.
				var unsubOlTopics                       = SubscribedTopics.Select(x => x.Topic).ToArray();

				Logger.Info($"Unsubscribe {unsubOlTopics.Count()} from old topics...");

				foreach (var topicString in unsubOlTopics)
				{
					await Client.UnsubscribeAsync(topicString);
					Logger.Info($"- {topicString}");
				}

				SubscribedTopics.Clear();
			}

			/*
			 * Subscibe to new topics
			 */
			var topics                                  = new List<MqttTopicFilter>();

			// HasTopic treats null and empty topics as absent. Example: if only DataTopic and
			// ResponseTopic are set, exactly two filters are subscribed.
			if (configuration.HasTopic(MqttConfigurationTopicType.DATA))
			{
				topics.Add(
					new MqttTopicFilterBuilder()
						.WithTopic(configuration.GetTopic(MqttConfigurationTopicType.DATA))
						.WithQualityOfServiceLevel(ConvertConfigPropertyToLib(configuration.QoS))
						.Build());
			}

			if (configuration.HasTopic(MqttConfigurationTopicType.RESPONSE))
			{
				topics.Add(
					new MqttTopicFilterBuilder()
						.WithTopic(configuration.GetTopic(MqttConfigurationTopicType.RESPONSE))
						.WithQualityOfServiceLevel(ConvertConfigPropertyToLib(configuration.QoS))
						.Build());
			}

			if (configuration.HasTopic(MqttConfigurationTopicType.INDICATION))
			{
				topics.Add(
					new MqttTopicFilterBuilder()
						.WithTopic(configuration.GetTopic(MqttConfigurationTopicType.INDICATION))
						.WithQualityOfServiceLevel(ConvertConfigPropertyToLib(configuration.QoS))
						.Build());
			}

			if (configuration.HasTopic(MqttConfigurationTopicType.EXTENSION))
			{
				topics.Add(
					new MqttTopicFilterBuilder()
						.WithTopic(configuration.GetTopic(MqttConfigurationTopicType.EXTENSION))
						.WithQualityOfServiceLevel(ConvertConfigPropertyToLib(configuration.QoS))
						.Build());
			}

			var subToTopics                             = topics.ToArray();

			Logger.Info($"Sub to {subToTopics.Count()} new topics...");

			foreach (var newTopic in subToTopics)
			{
				await Client.SubscribeAsync(newTopic);
				Logger.Info($"- {newTopic.Topic}");
			}

			/*
			 * Store topics
			 */
			Configuration                           = configuration;
			// The base IdentificationNumber is updated here; GenerateQueryDataObjectsPacket
			// validates it and addresses packets with it.
			IdentificationNumber                    = configuration.IdentificationNumber;
			// Appended only after every subscribe call has returned, so the list holds just the
			// topics from this call.
			SubscribedTopics.AddRange(topics);

			/*
			 * Success
			 */
			return true;
		}

		/// <summary>
		/// Returns true only when the client was connected and DisconnectAsync finished. It returns
		/// false when the client was already disconnected, or when DisconnectAsync threw, which is
		/// logged as a warning. Client must already exist from Connect.
		/// </summary>
		public async Task<bool> Disconnect()
		{
			Logger.Info($"Disconnecting...");

			/*
			 * Disconnect from server
			 */
			if (Client.IsConnected)
			{
				try
				{
					await Client.DisconnectAsync();

					Configuration                           = null;
					this.Connected                          = false;

					return true;
				}
				catch (Exception ex)
				{
					Logger.Warn($"Failed disconnecting", ex);
				}
			}

			/*
			 * Success
			 */
			return false;
		}

		#endregion

		#region Event handling: Message-received

		/// <summary>
		/// Returns null unless the communicator is connected and a configuration is stored.
		/// </summary>
		public string GetConnectedIdentificationNumber()
		{
			if (this.Connected && Configuration != null)
				return Configuration.IdentificationNumber;
			return null;
		}

		private async Task Client_ApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs arg)
		{
			// The incoming topic is matched against the configured filters, so wildcard filters
			// work; the message is dropped when there is no configuration or no match.
			if (Configuration != null && Configuration.GetTopicType(arg.ApplicationMessage.Topic, out MqttConfigurationTopicType topicType))
			{
                // Copies the payload into one contiguous byte array so the packetizers can index
                // it.
                var payload                             = arg.ApplicationMessage.Payload.ToArray();

				switch (topicType)
				{
					case MqttConfigurationTopicType.DATA:
						ProcessReceivedDataTopicPacket(payload);
						break;

					case MqttConfigurationTopicType.INDICATION:
						ProcessReceivedIndicationTopicPacket(payload);
						break;

					case MqttConfigurationTopicType.EXTENSION:
						ProcessReceivedExtensionTopicPacket(payload);
						break;

					case MqttConfigurationTopicType.RESPONSE:
						ProcessReceivedResponseTopicPacket(payload);
						break;

					default:
						Logger.Info($"Ignored (irrelavant topic)");
						break;

				}
			}
			else
			{
				Logger.Info($"Ignored message, no config or no topic support");
			}

            await Task.Yield();
        }
        
        #endregion

        #region Process received data (pre-split into type topics)

        /// <summary>
        /// DATA, INDICATION and EXTENSION payloads all go through the same M-Bus packet walk.
        /// </summary>
        private void ProcessReceivedDataTopicPacket(byte[] packetBytes)
		{
			ProcessReceivedMbusTopicPackets(packetBytes);
		}

		private void ProcessReceivedIndicationTopicPacket(byte[] packetBytes)
		{
			ProcessReceivedMbusTopicPackets(packetBytes);
		}

		private void ProcessReceivedExtensionTopicPacket(byte[] packetBytes)
		{
			ProcessReceivedMbusTopicPackets(packetBytes);
		}

		/// <summary>
		/// RESPONSE payloads are parsed as wireless M-Bus from offset 0 without the M-Bus walk.
		/// </summary>
		private void ProcessReceivedResponseTopicPacket(byte[] packetBytes)
		{
			/*
			 * NOTE : packet passed is the WMBUS formatted packet, not MBUS
			 */
			WmbusPacketizer.ProcessPacket(packetBytes, 0);
		}

		/// <summary>
		/// Decodes back-to-back M-Bus packets, moving the offset forward by each packet's length.
		/// Example: a 30-byte payload holding a 12-byte packet and an 18-byte packet goes 0 to 12
		/// to 30 and then stops. A null packet or a zero length ends the walk, which also stops an
		/// endless loop; any bytes left over are not decoded.
		/// </summary>
		private void ProcessReceivedMbusTopicPackets(byte[] packetBytes)
		{
			uint offset                                 = 0;

			while (packetBytes != null && offset < packetBytes.Length)
			{
				// The returned packet is used here only for its length.
				var packet                              = MbusPacketizer?.ProcessPacket(packetBytes, offset);
				if (packet == null || packet.PacketLength == 0)
					break;

				offset                                  += packet.PacketLength;
			}
		}

		#endregion

		#region Process received data (packetized)

		private void MbusPacketizer_OnReceivedPacketEvent(object sender, MbusPacketizerReceivedPacketEventArgs e)
		{
			/*
			 * Get packet
			 */
			var packet                              = e.Packet;
			// Checked before waiting, so a null packet never takes the semaphore.
			if (packet == null)
				return;

			/*
			 * Process
			 *
			 * NOTE : Only one at a time
			 */
			ProcessingReceiveMbusPacket.WaitOne();

			try
			{
                // C-field 0x47 takes the ACC-NR path; every other C-field is treated as a data
                // packet.
                if (packet.CField == 0x47)
                {
                    ProcessReceivedMbusAccNrPacket(sender, packet);
                }
                else
                {
                    ProcessReceivedMbusDataPacket(sender, packet);
                }

			}
			catch (Exception ex)
			{
				// The exception is logged and not rethrown, so the Release below still runs and
				// the next packet is not blocked.
				Logger.Warn($"Failed processing recevied MBUS packet: {ex.Message}", ex);
			}

			ProcessingReceiveMbusPacket.Release();
		}

        /// <summary>
        /// Some firmware sends out a special ACC-NR packet when noticing a device
        /// an this provides device-type and identification number.
        /// </summary>
		private void ProcessReceivedMbusAccNrPacket(object sender, MbusPacket packet)
		{
			// Only a long transport header carries the identity fields; any other header throws,
			// and the packet event handler catches and logs it.
			var transportHeader                         = packet.TransportHeader as MbusLongTransportHeader;
			if (transportHeader != null)
			{
				OnDeviceConnected?.Invoke(
					this,
					new EnapiMqttDeviceConnectedEventArgs
					{
						IdentificationNumber            = transportHeader.IdentificationNumber,
						ManufacturerCode                = transportHeader.ManufacturerCode,
						DeviceType                      = transportHeader.DeviceType,
						Version                         = transportHeader.Version,
					}
				);

				return;
			}

			throw new Exception("ACC-NR packet without long header NOT supported");
		}

		#endregion

		#region Process received data (enapi, non specific packetizer received events)

		/// <summary>
		/// Ignores every ENAPI packet whose command byte does not map to ENAPI_DATA, including
		/// bytes that do not map to the enum at all.
		/// </summary>
		private void EnapiPacketizer_OnReceivedPacketEvent(object sender, EnapiPacketizerReceivedPacketEventArgs e)
		{
			/*
			 * Get packet
			 */
			var packet                              = e.Packet;
			if (packet == null)
				return;

			/*
			 * Skip packets that are NOT response-data-objects
			 */
			var command                             = packet.Command.TryGetCommandByteAsEnum<EnapiBaseCommand>();
			if (command == null || command.Value != EnapiBaseCommand.ENAPI_DATA)
				return;

			/*
			 * Pass data to WMBUS processing layer
			 */
			ProcessReceivedEnapiDataPacket(packet);
		}

		/// <summary>
		/// Only responses with CPU index 0 or no CPU index replace Version; responses for other CPU
		/// indices leave it as it is.
		/// </summary>
		private void EnapiPacketizer_OnReceivedResponseVersionEvent(object sender, EnapiPacketizerReceivedResponseVersionEventArgs e)
		{
			/*
			 * Is IM871 Wless M-Bus?
			 */
			if ((e.Version.CpuIndex ?? 0) == 0)
				Version                                 = e.Version;
		}

		#endregion

		#region Process received data (packetized)

		/// <summary>
		/// The wireless M-Bus packet is read starting at HeaderLength minus LengthFieldLength.
		/// Example: a header of 5 bytes with a 1-byte length field starts parsing at offset 4.
		/// </summary>
		private void ProcessReceivedEnapiDataPacket(EnapiPacket packet)
		{
			/*
			 * Send the packet data to WMBUS packetizer
			 * so it can extraxt important infor (RSServices/IM871 IM2 format)
			 */
			WmbusPacketizer.ProcessPacket(packet.PacketBytes, packet.Command.HeaderLength - packet.Command.LengthFieldLength);
		}

		/// <summary>
		/// Reads the bridge data records from the M-Bus payload. Lookups with (0, 0) give bridge
		/// values (RSSI, date and time, fabrication number, wireless container) and lookups with
		/// (0, 1) give repeater values. These are combined into one received-data event. A wireless
		/// container is parsed again as wireless M-Bus; otherwise the packet is treated as wired.
		/// </summary>
		private void ProcessReceivedMbusDataPacket(object sender, MbusPacket packet)
		{
            /*
             * Extract data records
             */
            MbusDatarecordCollection dataRecords    = MbusHelper.ExtractAllDataRecords(packet.PayloadBytes, 0);


            // Defaults for when records are missing: no RSSI, DateTime.MinValue as the receive
            // time, and the outer M-Bus header, payload and packet bytes.
            int? bridgeRssi                         = null;
            DateTime receivedDateTime               = DateTime.MinValue;
            string bridgerIdentificationNumber      = null;
            EnapiDataExtraRoutingHeader routingInformation  = null;
            MbusLinkHeader linkHeader               = null;
            MbusTransportHeader transportHeader     = packet.TransportHeader;
            byte[] payloadBytes                     = packet.PayloadBytes;
            byte[] dataBytes                        = packet.PacketBytes;
            EnapiDataSource packetSource;

            /*
			 * Handle bridge RSSI
			 */
            MbusRssiDatarecord bridgeRssiDataRecord  = dataRecords.TryFindRecord<MbusRssiDatarecord>(0, 0);
            // The bridge RSSI goes into the event as-is, with no conversion.
            if (bridgeRssiDataRecord != null)
            {
                int bridgeRssiDbm                     = bridgeRssiDataRecord.Rssi;

                Logger.Info($"Extracted Bridge RSSI from datarecord: {bridgeRssiDbm}");

                bridgeRssi                          = bridgeRssiDbm;
            }

            /*
             * Handle bridge Date/Time
             */
            MbusDateTimeFormatIDatarecord bridgeRecievedDatetimeDatarecord  = dataRecords.TryFindRecord<MbusDateTimeFormatIDatarecord>(0, 0);
            if (bridgeRecievedDatetimeDatarecord != null)
            {
                DateTime bridgeReceivedAt           = bridgeRecievedDatetimeDatarecord.DateTime;

                Logger.Info($"Extracted bridge received Date/Time from datarecord: {bridgeReceivedAt}");

                receivedDateTime                    = bridgeReceivedAt;
            }

            /*
             * Handle bridge device identification
             */
            MbusFabricationNumberDatarecord bridgeIdentityDatarecord    = dataRecords.TryFindRecord<MbusFabricationNumberDatarecord>(0, 0);
            if (bridgeIdentityDatarecord != null)
            {
                string bridgerIdNo                  = bridgeIdentityDatarecord.FabricationNumber;

                Logger.Info($"Extracted Bridge IdNo: {bridgerIdNo}");

                bridgerIdentificationNumber         = bridgerIdNo;
            }

            /*
             * Handle repeater relative RSSI
             */
            MbusRelativeRssiDatarecord relativeRepeaterRssiDataRecord   = dataRecords.TryFindRecord<MbusRelativeRssiDatarecord>(0, 1);
            // The routing header is created only when a repeater RSSI or repeater identity record
            // exists; otherwise the event carries a null RoutingHeader.
            if (relativeRepeaterRssiDataRecord != null)
            {
                byte relativeRepeaterRssi           = relativeRepeaterRssiDataRecord.Rssi;

                Logger.Info($"Extracted Repeater relative RSSI from datarecord: {relativeRepeaterRssi}");

                if (routingInformation == null)
                {
                    routingInformation              = new EnapiDataExtraRoutingHeader();
                }
                routingInformation.RelativeRssi     = relativeRepeaterRssi;
            }

            /*
             * Handle repeater device identification
             */
            MbusFabricationNumberDatarecord repeaterIdDataRecord    = dataRecords.TryFindRecord<MbusFabricationNumberDatarecord>(0, 1);
            if (repeaterIdDataRecord != null)
            {
                string repeaterIdno                 = repeaterIdDataRecord.FabricationNumber;

                Logger.Info($"Extracted Repeater IdNo: {repeaterIdno}");

                if (routingInformation == null)
                {
                    routingInformation              = new EnapiDataExtraRoutingHeader();
                }
                routingInformation.FromAddress      = repeaterIdno;
            }

            /*
             * Beast wless adjustment. By some reason there is a missing header-byte in the WLess
             * container, there should be 2 bytes (0x96 0x10). Instead there is only 0x10 0x10...
             *
             * Adjust by decrementing length by one (should be OK for both TEST and PROD...)
             */
            MbusWmbusDataContainerDatarecord wmbusDataContainerRecord   = dataRecords.TryFindRecord<MbusWmbusDataContainerDatarecord>(0, 0);
            // Having a container record is what makes the source Wireless; from here on,
            // PacketBytes in the event holds the container bytes instead of the outer M-Bus
            // packet.
            if (wmbusDataContainerRecord != null)
            {
                /*
                 * Get src
                 */
                packetSource                        = EnapiDataSource.Wireless;

                /*
                 * Get WMBUS container data
                 */
                dataBytes                           = wmbusDataContainerRecord.WmbusDataContainer;

                /*
                 * Hack adjustment for early-SVN/firmware with missing 0x10 byte in WMBUS packet
                 */
                if (transportHeader is MbusLongTransportHeader mbusLongTransportHeader)
                {
                    // Applies only when the transport header version is 0x19 and Version reports
                    // 0x1E with SVN 1020; in that case the container's first byte is lowered by
                    // one, for example 0x20 becomes 0x1F.
                    if (mbusLongTransportHeader.Version == 0x19)
                    {
                        if (Version?.Version == 0x1E &&
                            Version?.Svn == 1020)
                        {
                            dataBytes[0]                = Convert.ToByte(dataBytes[0] - 1);
                        }
                    }
                }

                /*
                 * Send the inner detect receive data to WMBUS packetizer
                 * so it can extraxt important info (RSServices/IM871 IM2 format)
                 */
                WmbusPacket wmbusPacket                 = WmbusPacketizer.ProcessPacket(dataBytes, 0);
                // If parsing fails, the link header stays null and the outer M-Bus transport
                // header and payload are reported together with the container bytes.
                if (wmbusPacket != null)
                {
                    linkHeader                          = wmbusPacket.LinkHeader;
                    transportHeader                     = wmbusPacket.TransportHeader;
                    payloadBytes                        = wmbusPacket.PayloadBytes;
                }
                else
                {
                    Logger.Warn($"WMBUS packet processing returned no packet");
                }
            }
            else
            {
                // Wired packets get a link header only when the transport header is long; it is
                // decoded from that header, the full packet length and the C-field.
                packetSource                        = EnapiDataSource.Wired;

                if (transportHeader is MbusLongTransportHeader mbusLongTransportHeader)
                {
                    /*
                     * Decode and update MBUS/WMBUS link header
                     */
                    linkHeader                      = MbusHelper.DecodeLinkHeader(mbusLongTransportHeader, Convert.ToUInt32(dataBytes.Length), packet.CField);
                }
            }


            // Raised through the base class after the semaphore-guarded handler has gathered every
            // field; RSSI and RoutingHeader may be null.
            FireReceivedDataEvent(
                new EnapiMqttCommunicatorReceivedDataEventArgs
                {
                    Received                        = receivedDateTime,
                    Source                          = packetSource,
                    BridgerIdentificationNumber     = bridgerIdentificationNumber,
                    LinkHeader                      = linkHeader,
                    TransportHeader                 = transportHeader,
                    PacketBytes                     = dataBytes,
                    PayloadBytes                    = payloadBytes,
                    RoutingHeader                   = routingInformation,
                    RSSI                            = bridgeRssi
                }
            );
		}

        /// <summary>
        /// Every wireless M-Bus packet from the packetizer is passed to the ENAPI query-object
        /// response parser, with the current Version and the link header's identification number.
        /// </summary>
        private void WmbusPacketizer_OnReceivedPacketEvent(object sender, WmbusPacketizerReceivedPacketEventArgs e)
		{
			var packet                              = e.Packet;
			if (packet == null)
				return;

			/*
             * Pass the WMBUS payload on as a query-objects response
             */
			EnapiPacketizer.ProcessQueryObjectsPayloadResponse(Version, packet.LinkHeader.IdentificationNumber, packet.PayloadBytes, packet.PacketBytes);
		}

		#endregion

		#region Abstract implementations

		/// <summary>
		/// Throws if the identification number from the configuration is not valid. The ENAPI query
		/// payload is built for that number and wrapped as a SND-UD packet keyed with
		/// EncryptionKeyBytes.
		/// </summary>
		protected override byte[] GenerateQueryDataObjectsPacket(AbstractEnapiQueryObject[] queryObjects)
		{
			/*
			 * Check ID number
			 */
			if (!MbusHelper.IsValidIdentificationNumber(IdentificationNumber))
				throw new Exception("Invalid Identification number");

			/*
             * Setup EN'API-packet as WMBUS SEND-USER-DATA payload
             */
			var queryWmbusPayload                   = EnapiPacketizer.GenerateQueryObjectsPayload(Version, IdentificationNumber, queryObjects);

			/*
			 * Wrap as WMBUS-packet and produce packet bytes
			 * NOTE : Wrapping requires we use TPL SEC encryption key (and FORCE SND-UD)
			 */
			return WmbusPacketizer.GenerateSendUserDataPacket(IdentificationNumber, queryWmbusPayload, EncryptionKeyBytes).ToBytes();
		}

		/// <summary>
		/// Returns true once PublishConfigPacket returns, including when it skipped the publish;
		/// publish errors propagate as exceptions.
		/// </summary>
		protected override async Task<bool> SendQueryDataObjectsPacket(byte[] packetBytes)
		{
			/*
			 * Send config packet to MQTT server
			 */
			await PublishConfigPacket(packetBytes);

            /*
             * Success
             */
			return true;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Publishes only when a configuration with a non-null CONFIG topic exists and there are
		/// packet bytes; in every other case it logs a warning and returns.
		/// </summary>
		private async Task PublishConfigPacket(byte[] configPacketBytes)
		{
			/*
			 * Get topic for config, and publish
			 */
			var configTopic                         = Configuration?.GetTopic(MqttConfigurationTopicType.CONFIG);
			if (configTopic != null && configPacketBytes != null && configPacketBytes.Length > 0)
			{
				Logger.Info($"Sending config packet as MQTT payload: {ByteHelper.BytesToHexString(configPacketBytes)}");
				Logger.Info($"Publish on topic: {configTopic}");

                await Client.PublishAsync(
				    new MqttApplicationMessageBuilder()
					    .WithTopic(configTopic)
					    .WithPayload(configPacketBytes)
					    .WithQualityOfServiceLevel(ConvertConfigPropertyToLib(Configuration.QoS))
					    .Build());
			}
			else
			{
				Logger.Warn($"Ignored publish -- missing config");
			}
		}

		#endregion

		#region System.Object overrides
		
		/// <summary>
		/// Shows the configuration's text when one is stored, or the not-available resource string
		/// when none is.
		/// </summary>
		public override string ToString()
		{
			string str                              = $"{Resources.Mqtt.MqttWithConfig} ";

			if (Configuration != null)
			{
				str                                 += Configuration.ToString();
			}
			else
			{
				str                                 += Resources.Mqtt.NotAvailable;
			}

			return str;
		}
		#endregion

		#region MqttConfig-Mqtt helpers

		/// <summary>
		/// Maps each of the three configured QoS levels to the MQTTnet level of the same name; any
		/// other value throws.
		/// </summary>
		private MqttQualityOfServiceLevel ConvertConfigPropertyToLib(MqttConfigurationQoS configQoS)
		{
			switch (configQoS)
			{
				case MqttConfigurationQoS.AtMostOnce:
					return MqttQualityOfServiceLevel.AtMostOnce;

				case MqttConfigurationQoS.AtLeastOnce:
					return MqttQualityOfServiceLevel.AtLeastOnce;

				case MqttConfigurationQoS.ExactlyOnce:
					return MqttQualityOfServiceLevel.ExactlyOnce;

			}
			throw new Exception("Unknown QoS!");
		}

		#endregion
	}
}
