using Velsavo.Enapi;
using Velsavo.Enapi.Models;
using Velsavo.Enapi.QueryObjects;
using Velsavo.Mbus;
using Velsavo.Mbus.Models;
using Velsavo.Serial;
using System;
using System.Threading.Tasks;

namespace Velsavo.Dongle
{
  /// <summary>
  /// Send and transmit Enapi packets via dongle
  /// </summary>
  public class EnapiDongleCommunicator : AbstractEnapiSerialCommunicator
  {
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(EnapiDongleCommunicator));

    /// <summary>
    /// This is the amount of time (in milli-seconds) after which the communicator will timeout while waiting for an acknowledge from the dongle.
    /// </summary>
    private const uint QUERY_AWAIT_ACK_TIMEOUT_MILLIS = 1000;

    /// <summary>
    /// This is the number of times to retry (query) if all deliveries fail (to receive an acknowledge from the dongle)
    /// </summary>
    private const uint QUERY_NBR_OF_RETRIES = 20;

    /// <summary>
    /// This is the delay after which (in milli-seconds) we try again after that all deliveries has been unsuccessful
    /// </summary>
    private const uint QUERY_RETRY_DELAY_MILLIS = 2000; // 2 sec.

    /// <summary>
    /// Local or Remote mode
    /// </summary>
    public enum ConnectionMode
    {
      Local,
      Remote
    }

    /// <summary>
    /// Local or Remote mode
    /// </summary>
    ConnectionMode mode;
    public ConnectionMode Mode {
      get { return mode; }
      set {
        // NbrOfRetries changes only when the mode actually changes, so reassigning the current
        // mode keeps a hand-set value. Local gives one send per query. Remote gives 20 extra base
        // attempts, on top of the ack retries in SendQueryDataObjectsPacket.
        if (value != mode) {
          mode = value;
          switch (mode) {
          case ConnectionMode.Local:
            NbrOfRetries = 0;
            break;
          case ConnectionMode.Remote:
            NbrOfRetries = (int)QUERY_NBR_OF_RETRIES;
            break;
          }
        }
      }
    }

    /// <summary>
    /// UART output mode of the dongle
    /// </summary>
    public EnapiUartOutputMode UartOutputMode { get; private set; }

    /// <summary>
    /// This is the version obtained from the remote device (if any)
    /// </summary>
    public EnapiVersion RemoteVersion { get; internal set; }

    /// <summary>
    /// Get the correct version depending on mode (remote or local)
    /// </summary>
    protected EnapiVersion ModeVersion {
      get {
        switch (Mode) {
        case ConnectionMode.Local: return Version;
        case ConnectionMode.Remote: return RemoteVersion;
        default:
          return null;
        }
      }
      set {
        switch (Mode) {
        case ConnectionMode.Local: Version = value; break;
        case ConnectionMode.Remote: RemoteVersion = value; break;
        }
      }
    }

    /// <summary>
    /// CTOR
    /// </summary>
    /// <param name="transport"></param>
    public EnapiDongleCommunicator(AbstractSerialTransport transport) : base(transport)
    {
      EnapiPacketizer.OnReceivedResponseVersionEvent += EnapiPacketizer_OnReceivedResponseVersionEvent;
    }

    /// <summary>
    /// Connect to dongle
    /// </summary>
    /// <param name="config"></param>
    /// <param name="checkReady">Set to true to CHECK READY, set to false if not (and just continue regardless)</param>
    /// <returns></returns>
    public async override Task<bool> ConnectAsync(SerialConfiguration config, bool checkReady = true)
    {
      Logger.Info("Connecting... " + config?.ToString());
      // Local mode here makes the queries in base.ConnectAsync go straight to the dongle without
      // an IdentificationNumber. It also stores version responses in Version and resets
      // NbrOfRetries to 0.
      Mode = ConnectionMode.Local; // NOTE: we set mode to local here so that the ConnectAsync() can (eventually) check for version too!
      if (await base.ConnectAsync(config, checkReady)) {
        // This is set before the query so that a dongle rejecting the query leaves the parser on
        // the legacy layout.
        UartOutputMode = EnapiUartOutputMode.LegacyFormatNoRepeaterInfo;

        try {
          // We will first try to get the current mode...
          UartOutputMode = await GetUartOutputMode(1000);
          Logger.Info("Successfully extracted UART output mode (" + UartOutputMode.ToString() + ")");
          if (UartOutputMode != EnapiUartOutputMode.DongleFormatRssiNotInLengthWithMbusInfo) {
            // The current format is NOT what we prefer -- we set it...
            Logger.Info("Try to set/change UART output mode!");
            // The mode kept is the one the set call reports back, not necessarily the one
            // requested.
            UartOutputMode = await SetUartOutputMode(EnapiUartOutputMode.DongleFormatRssiNotInLengthWithMbusInfo, 1000);
          }
        } catch (Exception ex) {
          // We failed to set the uart output mode (but that could be due to that the dongle is of an older version that doesn't understand this query...)
          Logger.Error("Failed get/set dongle UART output mode -- assuming it's the old mode (" + UartOutputMode.ToString() + ")", ex);
        }

        // Lets set the new mode...
        Mode = ConnectionMode.Remote;
      }

      return Connected;
    }

    /// <summary>
    /// Process version packets that we receive from the remote device
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void EnapiPacketizer_OnReceivedResponseVersionEvent(object sender, EnapiPacketizerReceivedResponseVersionEventArgs e)
    {
      // Version responses fill Version while in Local mode, during connect, and RemoteVersion once
      // in Remote mode.
      ModeVersion = e.Version;
    }

    /// <summary>
    /// Handle data packet from the dongle
    /// </summary>
    /// <param name="packet"></param>
    protected override void ProcessDataPacket(WmbusPacket packet, EnapiDataSource source)
    {
      // A null packet is dropped without firing any event.
      if (packet == null) {
        return;
      }

      // Process application payload (it MIGHT be components...)
      EnapiPacketizer.ProcessQueryObjectsPayloadResponse(ModeVersion, IdentificationNumber, packet.PayloadBytes, packet.PacketBytes);

      // Extract data objects
      byte[] packetBytes = packet.PacketBytes;
      MbusLinkHeader linkHeader = packet.LinkHeader;
      MbusTransportHeader transportHeader = packet.TransportHeader;
      byte[] payloadBytes = packet.PayloadBytes;

      // NOTE: We must SET the remote type here since there is no way to know this in Enapi protocol
      //       and we do this since it's to late in EnapiPacketizer_OnReceivedResponseVersionEvent etc...
      if (RemoteVersion?.DeviceType == 0) {
        // Best guess at this point...
        if (linkHeader.DeviceType == MbusDeviceType.WATER && linkHeader.Version == 0x0b) {
          RemoteVersion.DeviceType = linkHeader.DeviceType;
        }
      }

      // Calculate amount of extra bytes (prepended after packet) based on UART output mode
      uint nbrOfExtraBytes = 0;
      // nbrOfExtraBytes holds the offset in packetBytes where the dongle's trailing bytes begin,
      // not how many there are. It stays 0 for an unknown UART mode, and the check below then
      // skips the whole block, so no data event fires for that packet.
      switch (UartOutputMode) {
      case EnapiUartOutputMode.FullRepeaterInfoVer9_: // fallthrough
      // The legacy layouts start the trailing block at the header length minus one.
      case EnapiUartOutputMode.LegacyFormatNoRepeaterInfo: nbrOfExtraBytes = linkHeader.PacketLength - 1; break; // Extract CRC length due to that it's not within LINK header (length)
      // In this format the length byte does not count itself, so the trailing block starts one
      // past the header length. For a header length of 44 it starts at offset 45.
      case EnapiUartOutputMode.DongleFormatRssiNotInLengthWithMbusInfo: nbrOfExtraBytes = linkHeader.PacketLength + 1; break; // Length field itself is not counted in the length
      default: Logger.Warn("UNEXPECTED UART OUTPUT FORMAT: " + UartOutputMode.ToString()); break;
      }

      // Extract extra bytes?
      if (nbrOfExtraBytes > 0) {
        byte[] extraBytes = null;
        uint extraBytesLength = 0;
        // If the header claims more bytes than were received, extraBytesLength stays 0 and nothing
        // is parsed. The event below still fires, with RSSI, mode, frame format, frequency error
        // and routing header all null.
        if (nbrOfExtraBytes <= Convert.ToUInt32(packetBytes.Length)) {
          // Example in the dongle format: a header length of 44 gives offset 45, so a 51-byte
          // packet leaves 6 trailing bytes.
          extraBytesLength = Convert.ToUInt32(packetBytes.Length) - nbrOfExtraBytes;
        } else {
          Logger.Warn("Packet length in link header exceeds received packet size!");
        }
        if (extraBytesLength > 0) {
          extraBytes = new byte[extraBytesLength];
          Array.Copy(packetBytes, nbrOfExtraBytes, extraBytes, 0, extraBytesLength);
        }
        int? rssi = null;
        EnapiMbusModeOutputType? enapiModeOutputType = null;
        EnapiMbusFrameOutputFormat? enapiFrameOutputFormat = null;
        int? frequencyError = null;
        EnapiDataExtraRoutingHeader routingHeader = null;

        if (extraBytes != null && extraBytes.Length > 0) {
          int extraOffset = 0;

          // Fetch RSSI for those that are capable of it...
          switch (UartOutputMode) {
          case EnapiUartOutputMode.FullRepeaterInfoVer9_: // fallthrough
          case EnapiUartOutputMode.LegacyFormatNoRepeaterInfo:
            if (extraBytes.Length >= 1) {
              // The legacy layouts carry only a signed RSSI, in the last trailing byte.
              rssi = Convert.ToInt32((sbyte)extraBytes[extraBytes.Length - 1 - (0)]);
              extraOffset = 1;
            } else {
              Logger.Warn("Not enough extra bytes!");
            }
            break;

          case EnapiUartOutputMode.DongleFormatRssiNotInLengthWithMbusInfo:
            // The dongle format appends four bytes, read from the end: RSSI, M-Bus mode, frame
            // format and frequency error. RSSI and frequency error go through sbyte, so 0xB5 reads
            // as -75.
            if (extraBytes.Length >= 4) {
              // UART output mode is CURRENT -- let's display everything included in the normal UART mode
              rssi = Convert.ToInt32((sbyte)extraBytes[extraBytes.Length - 1 - (3)]);
              enapiModeOutputType = (EnapiMbusModeOutputType)extraBytes[extraBytes.Length - 1 - (2)];
              enapiFrameOutputFormat = (EnapiMbusFrameOutputFormat)extraBytes[extraBytes.Length - 1 - (1)];
              frequencyError = Convert.ToInt32((sbyte)extraBytes[extraBytes.Length - 1 - (0)]);
              // Example: a raw value of -2 gives -3173.828125, which Convert.ToInt32 rounds to
              // -3174.
              frequencyError = Convert.ToInt32(frequencyError * 1586.9140625);
              extraOffset = 4;
            } else {
              Logger.Warn("Not enough extra bytes!");
            }
            break;

          default:
            // Not sure how to handle it so lets just as if there are more bytes to process
            Logger.Warn("FAILED parsing data from extra-bytes due to unknown UART output mode");
            break;
          }

          // Resize the extra bytes array?
          if (extraOffset > 0) {
            // Array.Resize keeps the leading bytes and drops the parsed tail. Any bytes left over
            // go to the routing decoder from offset 0. Six trailing bytes in the dongle format
            // leave two.
            Array.Resize(ref extraBytes, extraBytes.Length - extraOffset); // extract RSSI etc.
          }

          // Handle routing data?
          if (extraBytes.Length > 0) {
            // OK we have more bytes left -- byte this should contain ROUTING data -- so try to decode this...
            routingHeader = EnapiHelper.DecodeDataExtraRoutingHeader(extraBytes, 0);
          }
        }

        // Fire event about that we have received data!
        FireReceivedDataEvent(new EnapiCommunicatorReceivedDataEventArgs()
        {
          Received = DateTime.Now,
          Source = source,
          LinkHeader = linkHeader,
          TransportHeader = transportHeader,
          PacketBytes = packetBytes,
          PayloadBytes = payloadBytes,
          RSSI = rssi,
          MbusMode = enapiModeOutputType,
          FrameFormat = enapiFrameOutputFormat,
          FrequencyError = frequencyError,
          RoutingHeader = routingHeader
        });
      }
    }

    /// <summary>
    /// Generate packet that we are to send to query the object(s)
    /// </summary>
    /// <param name="queryObjects"></param>
    /// <returns></returns>
    protected override byte[] GenerateQueryDataObjectsPacket(AbstractEnapiQueryObject[] queryObjects)
    {
      switch (Mode) {
      case ConnectionMode.Local:
        // NOTE: Version may be NULL here ( due to that query-versions failed to retrieve an appropriate version or something like that...)
        return EnapiPacketizer.GenerateQueryObjectsPayload(ModeVersion, queryObjects);
      case ConnectionMode.Remote:
        // NOTE: Version may be NULL here ( due to that query-versions failed to retrieve an appropriate version or something like that...)
        if (!MbusHelper.IsValidIdentificationNumber(IdentificationNumber)) {
          throw new Exception("Invalid Identification number");
        }
        // The payload is wrapped twice: first in a wM-Bus send-user-data packet addressed to
        // IdentificationNumber with EncryptionKeyBytes, then in a raw M-Bus data packet for the
        // dongle.
        byte[] payloadBytes = EnapiPacketizer.GenerateQueryObjectsPayload(ModeVersion, IdentificationNumber, queryObjects);
        byte[] packetBytes = WmbusPacketizer.GenerateSendUserDataPacket(IdentificationNumber, payloadBytes, EncryptionKeyBytes).ToBytes();
        return EnapiPacketizer.GenerateRawMbusDataPacket(packetBytes, EncryptionKeyBytes).ToBytes();
      default:
        throw new Exception("Unexpected dongle mode");
      }
    }

    /// <summary>
    /// Send a packet (that we have obtained from 'GenerateQueryDataObjectsPacket')
    /// </summary>
    /// <param name="packetBytes"></param>
    /// <returns></returns>
    protected async override Task<bool> SendQueryDataObjectsPacket(byte[] packetBytes)
    {
      switch (Mode) {
      case ConnectionMode.Local:
        // Local mode sends once and reports success without waiting for an ack. The response wait
        // is left to QueryDataObjects.
        await Protocol.Query(packetBytes);
        return true;
      case ConnectionMode.Remote:
        // We are to query a remote device here...
        bool success = false;
        // Worst case is 20 sends, each waiting up to 1000 ms for the ack, with a 2000 ms pause
        // after all but the last: 20×1000 + 19×2000 = 58 s before the exception. That exception
        // leaves the base QueryDataObjects loop, so its own retries never follow an ack failure.
        uint nbrOfAwaitAckRetriesLeft = QUERY_NBR_OF_RETRIES;
        do {
          await Protocol.Query(packetBytes);
          success = await AwaitAck(QUERY_AWAIT_ACK_TIMEOUT_MILLIS);
          if (!success) {
            Logger.Warn("We failed, and there's " + (--nbrOfAwaitAckRetriesLeft) + " reties left...");
            if (nbrOfAwaitAckRetriesLeft > 0) {
              // Wait a while and then send the packet again...
              Logger.Info("Wait a while and then let's try again!");
              System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(QUERY_RETRY_DELAY_MILLIS));
            } else {
              Logger.Info("No more attempts left -- we failed");
              break;
            }
          }
        } while (!success);

        if (!success) {
          throw new Exception(Resources.Dongle.FailedQueryingDongle);
        }
        return success;
      default:
        throw new Exception("Invalid mode!");
      }
    }

    /// <summary>
    /// DEBUG: Get current dongle information
    /// </summary>
    public override string ToString()
    {
      string ret = string.Format("{0} ", Resources.Dongle.DongleWithConfig);
      if (SerialConfig != null) {
        ret += SerialConfig.ToString();
      } else {
        ret += Resources.Dongle.NotAvailable;
      }
      ret += string.Format(", {0}: ", Resources.Dongle.Version);
      // This shows the locally stored Version in both modes.
      if (Version != null) {
        ret += Version.ToString();
      } else {
        ret += Resources.Dongle.NotAvailable;
      }
      return ret;
    }
  }
}
