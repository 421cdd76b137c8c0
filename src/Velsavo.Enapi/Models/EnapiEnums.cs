/*
 * Defines the byte codes of the command set and the encoded values that settings take.
 * EnapiBaseCommand holds the main command codes. EnapiExtensionTable holds five codes from 0xFA to
 * 0xFE. Separate enums number their commands from small values, so the same number recurs across
 * them: 0x04 is ENAPI_SET_MAX_DEVICES in the table 1 enum, ENAPI_GET_NW_MASK in the table 2 enum
 * and ENAPI_CUSTOM_METER_SUPPRESSION_TIMER in the table 3 enum. Most enums are backed by byte, and
 * many members carry a Description attribute with a readable text for the value.
 */
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Velsavo.Enapi.Models
{
	/// <summary>
	/// A member without a value takes the previous value plus one, so ENAPI_SET_ACCEPT is 3 and
	/// ENAPI_STATUS is 4; inserting a member inside such a run renumbers every later member up to
	/// the next explicit value and changes their byte codes.
	/// </summary>
	public enum EnapiBaseCommand : byte
	{
		ENAPI_READY = 1,
		ENAPI_VERSION_LONG = 2,
		ENAPI_SET_ACCEPT,
		ENAPI_STATUS,
		ENAPI_DATA = 6,
		ENAPI_ONLY_ROUTE_REPEATER_DATA,
		ENAPI_SET_MAX_HOPS,
		ENAPI_MAX_HOPS,
		ENAPI_VERSION = 13,
		ENAPI_SET_PULSE_LENGTH,
		ENAPI_PULSE_LENGTH,
		/// <summary>
		/// ENAPI_PULSE_LENGTH already counts up to 15, so this member shares the value 15; the two
		/// compare equal, and turning 15 back into a name yields only one of them.
		/// </summary>
		ENAPI_MAX_HOPS_DUMMY = 15,
		ENAPI_NACK = 16,
		ENAPI_ACK,
		ENAPI_MBUS_MODE = 20,
		ENAPI_SET_MBUS_MODE,
		ENAPI_WIRED_DATA,
		ENAPI_SET_DEBUG,
		ENAPI_DEBUG,
		ENAPI_SET_SERIAL_OUTPUT = 26,
		ENAPI_SET_LISTEN_TIMER,
		ENAPI_SET_MESSAGE_SUPRESSION_TIMER,
		ENAPI_LISTEN_TIMER = 30,
		ENAPI_MESSAGE_SUPRESSION_TIMER,
		ENAPI_SET_ENCRYPTION = 35,
		ENAPI_ENCRYPTION,
		ENAPI_PASSWORD_REQUIRED,
		ENAPI_DO_FACTORY_RESET,
		ENAPI_SET_CHANGE_PASSWORD,
		ENAPI_CHANGE_PASSWORD,
		ENAPI_SET_MIN_RSSI,
		ENAPI_MIN_RSSI,
		ENAPI_SET_POLL_TIME,
		ENAPI_SET_STARTUP_REED_TIMER,
		ENAPI_STARTUP_REED_TIMER,
		ENAPI_SET_APPEND_RSSI,
		ENAPI_APPEND_RSSI,
		ENAPI_USED_SENSOR_ROUTING_SLOTS,
		ENAPI_SENSOR_ROUTING_TABLE,
		ENAPI_SET_AUTOMATIC_METER_INSTALLATION,
		ENAPI_AUTOMATIC_METER_INSTALLATION,
		ENAPI_SENSOR_ROUTING_TABLE_RESPONSE,
		ENAPI_SET_MANUFACTURES_TO_ROUTE,
		ENAPI_SET_NEXT_HOP_REPEATER,
		ENAPI_NEXT_HOP_REPEATER,
		ENAPI_SET_UART_OUTPUT_MODE,
		ENAPI_UART_OUTPUT_MODE,
		ENAPI_RAW_MBUS_DATA = 62,
		ENAPI_MANUFACTURES_TO_ROUTE,
		ENAPI_DEVICE_ID,
		ENAPI_SET_ONLY_ROUTE_LONGEST_PACKETS,
		ENAPI_ONLY_ROUTE_LONGEST_PACKETS,
		ENAPI_MESSAGE_NOT_SUPPORTED,
		ENAPI_RESTART_AUTOLOCK,
		ENAPI_AUTOLOCK,
		ENAPI_SET_TX_INTERVAL,
		ENAPI_TX_INTERVAL,
		ENAPI_SET_AES_KEY,
		ENAPI_AES_KEY,
		/// <summary>
		/// Counting from ENAPI_RAW_MBUS_DATA = 62 puts ENAPI_SET_DIF at 74 and ENAPI_DIF at 75, the
		/// same one-apart pairing that many SET_ members have with their counterparts.
		/// </summary>
		ENAPI_SET_DIF,
		ENAPI_DIF,
		ENAPI_SET_VIF,
		ENAPI_VIF,
		ENAPI_SET_NODE_TYPE,
		ENAPI_NODE_TYPE,
		ENAPI_SET_PULSE,
		ENAPI_PULSE,
		ENAPI_SET_METER_ID = 91,
		ENAPI_METER_ID,
		ENAPI_SET_RADIO_ON_OFF,
		ENAPI_RADIO_ON_OFF,
		ENAPI_GET_ALARM,
		ENAPI_CLEAR_ALARM,
		ENAPI_SET_DUE_DATE,
		ENAPI_DUE_DATE,
		ENAPI_SET_CLOCK = 101,
		ENAPI_CLOCK,
		ENAPI_SET_START_TIME,
		ENAPI_START_TIME,
		ENAPI_SET_PULSE_FACTOR,
		ENAPI_PULSE_FACTOR,
		ENAPI_AES_KEY_CHANGED,
		ENAPI_SET_FACTORY_RESET = 115,
		ENAPI_FACTORY_RESET,
		ENAPI_SET_MIN_MODEM_COMM_UPLOAD_INTERVAL,
		ENAPI_MIN_MODEM_COMM_UPLOAD_INTERVAL,
		ENAPI_SET_MIN_LISTEN_INTERVAL,
		ENAPI_MIN_LISTEN_INTERVAL,
		ENAPI_SET_ROUTE_ALL_MESSAGES = 128,
		ENAPI_ROUTE_ALL_MESSAGES,
		ENAPI_SET_ONCE_START_TIME,
		ENAPI_ONCE_START_TIME,
		ENAPI_SET_ANTENNA_GAIN,
		ENAPI_ANTENNA_GAIN,
		ENAPI_UPGRADE_BRIDGE = 136,
		ENAPI_UPGRADE_BRIDGE_STARTED,
		ENAPI_SET_MODEM_UPLOAD_TIME,
		ENAPI_MODEM_UPLOAD_TIME,
		ENAPI_SET_INTERNET_SETTINGS,
		ENAPI_INTERNET_SETTINGS,
		ENAPI_SET_MODEM_COMM_SETTINGS,
		ENAPI_MODEM_COMM_SETTINGS,
		ENAPI_SET_GPRS_LTE_SETTINGS,
		ENAPI_GPRS_LTE_SETTINGS,
		ENAPI_SET_MODEM_COMM_ALWAYS_ONLINE = 147,
		ENAPI_MODEM_COMM_ALWAYS_ONLINE,
		ENAPI_SET_SOUND_INDICATIONS,
		ENAPI_GET_SOUND_INDICATIONS,
		ENAPI_SET_MODBUS_MASTER_SETTING = 155,
		ENAPI_MODBUS_MASTER_SETTING,
		ENAPI_MODBUS_MASTER_USED_SETTING_INDEXES,
		ENAPI_SET_MODEM_CONFIG_UPTIME = 160,
		ENAPI_GET_MODEM_CONFIG_UPTIME,
		ENAPI_SET_MODEM_SETTINGS = 168,
		ENAPI_MODEM_SETTINGS,
		ENAPI_SET_INTERNET_SECURITY,
		ENAPI_INTERNET_SECURITY,
		ENAPI_SET_MODEM_COMM_PARAM,
		ENAPI_MODEM_COMM_PARAM,
		ENAPI_UPGRADE_BRIDGE_MODEM = 176,
		ENAPI_UPGRADE_BRIDGE_MODEM_STARTED,
		ENAPI_APPLY_MODEM_COMM_SETTINGS = 180,
		ENAPI_MODEM_COMM_SETTINGS_APPLIED,
		ENAPI_SET_MODEM_ANTENNA,
		ENAPI_MODEM_ANTENNA,
		ENAPI_SET_WMBUS_ANTENNA,
		ENAPI_WMBUS_ANTENNA,
		ENAPI_SET_RANDOM_UPLOAD_VALUE = 188,
		ENAPI_RANDOM_UPLOAD_VALUE,
		ENAPI_GET_MODEM_VERSION = 190,
		ENAPI_SET_PULSE_PULLUP = 194,
		ENAPI_GET_PULSE_PULLUP,
		ENAPI_SET_PULSE_VOLTAGE,
		ENAPI_GET_PULSE_VOLTAGE,
		ENAPI_SET_MEASUREMENT,
		ENAPI_GET_MEASUREMENT,
		ENAPI_RESTART_CPU = 240,
		/// <summary>
		/// Datagram and FormattedDatagram take 10 and 11, codes that no numbered command above
		/// uses, though they are listed last.
		/// </summary>
		Datagram = 0x0A,
		FormattedDatagram = 0x0B
	}

	/// <summary>
	/// These codes sit above every EnapiBaseCommand value, whose highest is ENAPI_RESTART_CPU at
	/// 240 (0xF0), so the two sets do not overlap.
	/// </summary>
	public enum EnapiExtensionTable : byte
	{
		ENAPI_EXTENSION_TABLE_1 = 0xFA,
		ENAPI_EXTENSION_TABLE_2 = 0xFB,
		ENAPI_EXTENSION_TABLE_3 = 0xFC,
		ENAPI_EXTENSION_TABLE_4 = 0xFD,
		DLMS_COSEM = 0xFE
	}

	/// <summary>
	/// Values count from 0x04 up to ENAPI_SET_SEND_MIOTY_TEST_PACKET at 0x10; the explicit 0x11
	/// equals what counting gives, 0x12 is skipped, and the last member is 0x15.
	/// </summary>
	public enum EnapiExtentionTable1Command : byte
	{
		ENAPI_SET_MAX_DEVICES = 0x04,
		ENAPI_MAX_DEVICES,
		ENAPI_SET_IGNORE_DUTY_CYCLE,
		ENAPI_IGNORE_DUTY_CYCLE,
		ENAPI_SET_AUTOMATIC_METER_LIST_CLEAR,
		ENAPI_AUTOMATIC_METER_LIST_CLEAR,
		ENAPI_SET_MIOTY_FORMAT,
		ENAPI_MIOTY_FORMAT,
		ENAPI_SET_ASYNC_SYNC_SUPRESSION,
		ENAPI_ASYNC_SYNC_SUPRESSION,
		ENAPI_SET_LBT_MIOTY_BRIDGE,
		ENAPI_LBT_MIOTY_BRIDGE,
		ENAPI_SET_SEND_MIOTY_TEST_PACKET,
		ENAPI_MIOTY_TEST_PACKET = 0x11,
		ENAPI_GET_EXTENSIONCARD_TYPE = 0x13,
		ENAPI_SET_EXTENSIONCARD_READ_INTERVAL,
		ENAPI_GET_EXTENSIONCARD_READ_INTERVAL
	}

	/// <summary>
	/// Starts at 1, so a zero byte matches no member.
	/// </summary>
	public enum EnapiEraseFlash : byte
	{
		All = 0x01,
		Logs = 0x02
	}

	public enum EnapiExtensionCardType : byte
	{
		[Description("None")]
		None = 0x00,
		[Description("Pulse counter")]
		PulseCounter,
		[Description("Modbus")]
		Modbus,
		[Description("mBus")]
		Mbus
	}

	/// <summary>
	/// No member uses 0x05, 0x06, 0x0B, 0x0D or 0x0F to 0x16; the last four members run from 0x17
	/// to 0x1A.
	/// </summary>
	public enum EnapiExtentionTable2Command : byte
	{
		ENAPI_SET_IP_ADDRESS = 0x01,
		ENAPI_GET_IP_ADDRESS,
		ENAPI_SET_NW_MASK,
		ENAPI_GET_NW_MASK,
		ENAPI_SET_STD_GATEWAY_ADDRESS = 0x07,
		ENAPI_GET_STD_GATEWAY_ADDRESS,
		ENAPI_SET_DHCP,
		ENAPI_GET_DHCP,
		ENAPI_GET_MAC_ADDRESS = 0x0C,
		ENAPI_GET_NW_STATUS = 0x0E,
		ENAPI_APPLY_ETH_SETTINGS = 0x17,
		ENAPI_ETH_SETTINGS_APPLIED,
		ENAPI_SET_DNS_ADDRESS,
		ENAPI_GET_DNS_ADDRESS,
	}

	/// <summary>
	/// Counts from 1 to 17 at ENAPI_GET_MODEM_TRANSPORT_TYPE; the later explicit values leave 18,
	/// 22, 35, 38, 39 and 42 to 49 unused, and the last run ends with ENAPI_SET_FW_APPLY at 56.
	/// </summary>
	public enum EnapiExtentionTable3Command : byte
	{
		ENAPI_DEVICE_TYPE_SUPPRESSION_TIMER = 1,
		ENAPI_USED_DEVICE_TYPE_SUPPRESSION_TIMER_SLOTS,
		ENAPI_SET_CUSTOM_METER_SUPPRESSION_TIMER,
		ENAPI_CUSTOM_METER_SUPPRESSION_TIMER,
		ENAPI_SET_SUPPRESSION_TIMER_INDEXES,
		ENAPI_SUPPRESSION_TIMER_INDEXES,
		ENAPI_SET_CA_FILE_HEADER,
		ENAPI_CA_FILE_HEADER,
		ENAPI_SEND_CA_FILE_BODY,
		ENAPI_CA_FILE_BODY_RESP,
		ENAPI_APPLY_CA_FILES,
		ENAPI_APPLY_CA_FILES_RESP,
		ENAPI_CA_FILE_TIMESTAMPS,
		ENAPI_SET_INTERNAL_SUPPRESSION_TIMER,
		ENAPI_GET_INTERNAL_SUPPRESSION_TIMER,
		ENAPI_SET_MODEM_TRANSPORT_TYPE,
		ENAPI_GET_MODEM_TRANSPORT_TYPE,
		ENAPI_GET_NETIF_TYPE = 19,
		ENAPI_SET_NETIF_POLICY,
		ENAPI_GET_NETIF_POLICY,
		ENAPI_GET_NETIF_USED = 23,
		ENAPI_SET_TRANSPORT_TYPE_TEMPLATE,
		ENAPI_GET_TRANSPORT_TYPE_TEMPLATE,
		ENAPI_SET_HTTP_AUTHENTICATION,
		ENAPI_GET_HTTP_AUTHENTICATION,
		ENAPI_USED_WIRED_SENSOR_ROUTING_SLOTS,
		ENAPI_WIRED_SENSOR_ROUTING_TABLE,
		ENAPI_SET_START_MBUS_SEARCH,
		ENAPI_GET_START_MBUS_SEARCH,
		ENAPI_SET_ERASE_FLASH,
		ENAPI_GET_ERASE_FLASH,
		ENAPI_WIRED_SENSOR_ROUTING_TABLE_RESPONSE,
		ENAPI_SET_WIRED_RESPONSE_TIME = 36,
		ENAPI_GET_WIRED_RESPONSE_TIME,
		ENAPI_SET_HTTP_POST_CONTENT_TYPE = 40,
		ENAPI_GET_HTTP_POST_CONTENT_TYPE,
		ENAPI_SET_WIRED_DATA_UART = 50,
		ENAPI_GET_WIRED_DATA_UART,
		ENAPI_SET_FW_HEADER,
		ENAPI_GET_FW_HEADER,
		ENAPI_SET_FW_BODY,
		ENAPI_GET_FW_BODY,
		ENAPI_SET_FW_APPLY
	}

	/// <summary>
	/// No member has an explicit value, so numbering starts at 0: ENAPI_MODEM_TX_INFO is 0 and
	/// ENAPI_DATA_TO_WMBUS is 4.
	/// </summary>
	public enum EnapiExtentionTable41Command : byte
	{
		ENAPI_MODEM_TX_INFO,
		ENAPI_MODEM_RX_INFO,
		ENAPI_GENERAL_DBG_INFO,
		ENAPI_DATA_FROM_WMBUS,
		ENAPI_DATA_TO_WMBUS
	}

	/// <summary>
	/// The number in a member's name is not its code: Template101 is 0 and Template401 is 3.
	/// </summary>
	public enum EnapiFtpTransportTypeTemplate : byte
	{
		[Description("Template 101")]
		Template101 = 0,
		[Description("Template 201")]
		Template201,
		[Description("Template 301")]
		Template301,
		[Description("Template 401")]
		Template401
	}

	/// <summary>
	/// Not declared as byte, so it is int-backed: Minutes is 0 and Hours is 1.
	/// </summary>
	public enum EnapiGlobalSuppressionTimerUnit
	{
		Minutes = 0,
		Hours
	}

	/// <summary>
	/// As with the FTP templates, Template101 is 0 and Template301 is 2.
	/// </summary>
	public enum EnapiHttpTransportTypeTemplate : byte
	{
		[Description("Template 101")]
		Template101 = 0,
		[Description("Template 201")]
		Template201,
		[Description("Template 301")]
		Template301
	}

	public enum EnapiInternalSuppressionTimer : byte
	{
		[Description("Off")]
		Off = 0,
		[Description("On")]
		On = 1
	}

	public enum EnapiLbtMiotyBridge : byte
	{
		[Description("Disabled")]
		Disabled = 0,
		[Description("Always enabled")]
		EnabledAlways,
		[Description("Enabled when needed")]
		EnabledWhenNeeded
	}

	/// <summary>
	/// int-backed; ENAPI_LENGTH_FIELD_NONE is 2, after the 8-bit (0) and 16-bit (1) members.
	/// </summary>
	public enum EnapiLengthField
	{
		ENAPI_LENGTH_FIELD_8BIT = 0,
		ENAPI_LENGTH_FIELD_16BIT,
		ENAPI_LENGTH_FIELD_NONE
	}

	/// <summary>
	/// Unknown takes 0, so a zero byte reads as Unknown; the three accept members are 1 to 3.
	/// </summary>
	public enum EnapiManufacturerToRouteFilterSuppression : byte
	{
		[Description("Unknown")]
		Unknown = 0,
		[Description("Accept only async")]
		AcceptOnlyAsync,
		[Description("Accept only sync")]
		AcceptOnlySync,
		[Description("Accept both sync and async")]
		AcceptAsyncAndSync
	}

	public enum EnapiMiotyFormat : byte
	{
		[Description("OMS4mioty")]
		Oms4mioty = 0,
		[Description("mioty4metering")]
		Mioty4metering
	}

	/// <summary>
	/// The codes are not in speed order: 300 to 38400 baud count up from 0xB8 to 0xBF, so the
	/// default Baudrate9k6 is 0xBD, while 57600 is 0xB7 and 115200 is 0xB6, both below 300; Unknown
	/// is 0xFF.
	/// </summary>
	public enum EnapiModbusMasterSettingBaudrate : byte
	{
		[Description("300")]
		Baudrate300 = 0xB8,
		[Description("600")]
		Baudrate600,
		[Description("1200")]
		Baudrate1k2,
		[Description("2400")]
		Baudrate2k4,
		[Description("4800")]
		Baudrate4k8,
		[Description("9600")]
		Baudrate9k6,
		[Description("19200")]
		Baudrate19k2,
		[Description("38400")]
		Baudrate38k4,
		[Description("57600")]
		Baudrate57k6 = 0xB7,
		[Description("115200")]
		Baudrate115k2 = 0xB6,
		[Description("---")]
		Unknown = 0xff
	}

	/// <summary>
	/// No member has the value 1: None is 0, Even 2 and Odd 3.
	/// </summary>
	public enum EnapiModbusMasterSettingParity : byte
	{
		[Description("None")]
		ParityNone = 0x00,
		[Description("Even")]
		ParityEven = 0x02,
		[Description("Odd")]
		ParityOdd = 0x03,
		[Description("---")]
		Unknown = 0xff
	}

	/// <summary>
	/// As in the other Modbus master setting enums, Unknown is 0xFF.
	/// </summary>
	public enum EnapiModbusMasterSettingResponseType : byte
	{
		[Description("None")]
		NoResponse = 0x00,
		[Description("With CRC")]
		ResponseWithCrc = 0x01,
		[Description("Without CRC")]
		ResponseWithoutCrc = 0x02,
		[Description("---")]
		Unknown = 0xff
	}

	/// <summary>
	/// The code is the stop bit count minus one: 1 stop bit is 0 and 2 stop bits is 1.
	/// </summary>
	public enum EnapiModbusMasterSettingStopbits : byte
	{
		[Description("1 stopbit")]
		Stopbits1 = 0x00,
		[Description("2 stopbits")]
		Stopbits2 = 0x01,
		[Description("---")]
		Unknown = 0xff
	}

	/// <summary>
	/// The Description texts name the antenna: Unlocked (0) reads as Internal and Locked (1) as
	/// External.
	/// </summary>
	public enum EnapiModemAntenna : byte
	{
		[Description("Internal")]
		Unlocked = 0,
		[Description("External")]
		Locked
	}

	public enum EnapiModemTransportType : byte
	{
		[Description("MQTT")]
		MQTT = 0,
		[Description("FTP")]
		FTP,
		[Description("HTTP")]
		HTTP
	}

	public enum EnapiMqttTransportTypeTemplate : byte
	{
		[Description("Wmbus")]
		Wmbus = 0
	}

	public enum EnapiNetworkInterfacePolicy : byte
	{
		[Description("Ethernet only")]
		EthernetOnly = 0,
		[Description("Ethernet over Modem")]
		EthernetOverModem,
		[Description("Modem only")]
		ModemOnly
	}

	public enum EnapiNetworkInterfaceType : byte
	{
		[Description("Modem")]
		Modem = 0,
		[Description("Ethernet")]
		Ethernet
	}

	/// <summary>
	/// The values are scattered and not listed in order: SOCKET_CLOSED 0, CONNECTION_INIT 0x13,
	/// CONNECTED_TO_MQTT 0x17, CONNECTION_IS_CLOSING 0x1C, STARTED 0xAA and GOT_IP 0xBB; any other
	/// byte can still be cast to this type but has no member or description.
	/// </summary>
	public enum EnapiNetworkStatusCode : byte
	{
		[Description("Started")]
		STARTED = 0xAA,
		[Description("Got IP")]
		GOT_IP = 0xBB,
		[Description("Connected to MQTT")]
		CONNECTED_TO_MQTT = 0x17,
		[Description("Socket closed")]
		SOCKET_CLOSED = 0x0,
		[Description("Connection initializing")]
		CONNECTION_INIT = 0x13,
		[Description("Connection is closing")]
		CONNECTION_IS_CLOSING = 0x1C
	}

	/// <summary>
	/// Resistor_1M is 0 and Resistor_56k is 1.
	/// </summary>
	public enum EnapiPulsePullup : byte
	{
		[Description("1M Ohm")]
		Resistor_1M = 0,
		[Description("56k Ohm")]
		Resistor_56k
	}

	public enum EnapiRouteMessagesMode : byte
	{
		[Description("Route only OMS messages")]
		ONLY_OMS_MESSAGES = 0x00,
		[Description("Route all messages")]
		ALL_MESSAGES = 0x01
	}

	public enum EnapiSoundIndications : byte
	{
		[Description("Buzzer off")]
		BuzzerOff = 0,
		[Description("Buzzer on")]
		BuzzerOn
	}

	/// <summary>
	/// TLS_1_2_or_1_3 is its own code, 5, and is not built from the 1.2 (3) and 1.3 (4) values.
	/// </summary>
	public enum EnapiTls : byte
	{
		[Description("TLS off")]
		OFF = 0,
		[Description("TLS 1.0")]
		TLS_1_0 = 1,
		[Description("TLS 1.1")]
		TLS_1_1 = 2,
		[Description("TLS 1.2")]
		TLS_1_2 = 3,
		[Description("TLS 1.3")]
		TLS_1_3 = 4,
		[Description("TLS 1.2/TLS 1.3")]
		TLS_1_2_or_1_3 = 5
	}

	/// <summary>
	/// Every member has an explicit value from 0 to 5, and none has a Description attribute.
	/// </summary>
	public enum EnapiUartOutputMode : byte
	{
		LegacyFormatNoRepeaterInfo = 0,
		FullRepeaterInfoVer7_8 = 1,
		FullRepeaterInfoVer9_ = 2,
		SpecialBrew = 3,
		SomethingFancy = 4,
		DongleFormatRssiNotInLengthWithMbusInfo = 5
	}


	/// <summary>
	/// Uses the same values as EnapiNetworkInterfaceType: Modem 0 and Ethernet 1.
	/// </summary>
	public enum EnapiUsedNetworkInterfaceType : byte
	{

		[Description("Modem")]
		Modem = 0,
		[Description("Ethernet")]
		Ethernet
	}

	/// <summary>
	/// Uses the same codes as EnapiModbusMasterSettingBaudrate, including 0xB7 for 57600 and 0xB6
	/// for 115200, both below 0xB8 for 300.
	/// </summary>
	public enum EnapiWiredMeterRoutingBaudrate : byte
	{
		[Description("300")]
		Baudrate300 = 0xB8,
		[Description("600")]
		Baudrate600,
		[Description("1200")]
		Baudrate1k2,
		[Description("2400")]
		Baudrate2k4,
		[Description("4800")]
		Baudrate4k8,
		[Description("9600")]
		Baudrate9k6,
		[Description("19200")]
		Baudrate19k2,
		[Description("38400")]
		Baudrate38k4,
		[Description("57600")]
		Baudrate57k6 = 0xB7,
		[Description("115200")]
		Baudrate115k2 = 0xB6,
		[Description("---")]
		Unknown = 0xff
	}

	/// <summary>
	/// Timeout is 0 and Ok is 1.
	/// </summary>
	public enum EnapiWiredMeterRoutingStatus : byte
	{
		[Description("Timeout")]
		Timeout = 0x00,
		[Description("OK")]
		Ok = 0x01
	}

	public enum EnapiWiredMeterSearchStatus : byte
	{
		[Description("Search not started")]
		NotStarted = 0,
		[Description("Search running")]
		Running = 1,
		[Description("Search stopped")]
		Stopped = 2
	}

	public enum EnapiWmbusAntenna : byte
	{
		[Description("Internal")]
		Internal = 0,
		[Description("External (single)")]
		ExternalSingle = 1,
		[Description("External (dual diversity)")]
		ExternalDualDiversity = 2,
	}

	public enum EnapiAuthmode : byte
	{
		[Description("None")]
		NONE = 0,
		[Description("Server authentication (CA cert)")]
		SERVER_CA_CERT,
		[Description("Server & client authentication")]
		SERVER_AND_CLIENT,
		[Description("Client authentication only")]
		CLIENT_ONLY
	}

	public enum EnapiAutoLock : byte
	{
		[Description("Unlocked")]
		Unlocked = 0,
		[Description("Locked")]
		Locked,
		[Description("Locked, wrong AES key")]
		LockedWrongKey
	}

	/// <summary>
	/// Unlike the Modbus rate codes, these count from 0 with the fastest rate first: 115200 is 0
	/// and 9600 is 4.
	/// </summary>
	public enum EnapiBaudrate : byte
	{
		[Description("115200")]
		Baud115k2 = 0,
		[Description("57600")]
		Baud57k6,
		[Description("38400")]
		Baud38k4,
		[Description("19200")]
		Baud19k2,
		[Description("9600")]
		Baud9k6
	}

	public enum EnapiCertificateType : byte
	{
		[Description("Root")]
		Root = 0,
		[Description("Client")]
		Client,
		[Description("Client key")]
		ClientKey
	}

	public enum EnapiDebug : byte
	{
		[Description("Disabled")]
		Disabled = 0,
		[Description("Enabled")]
		Enabled,
		[Description("Elevated")]
		Elevated
	}

	/// <summary>
	/// Daily to Yearly are 0 to 3; NotUsed jumps to 0xFF instead of following at 4.
	/// </summary>
	public enum EnapiDueDateType : byte
	{
		Daily = 0,
		Weekly,
		Monthly,
		Yearly,
		NotUsed = 0xff
	}

	/// <summary>
	/// The member names A to D are the codes 0 to 3; only the Description texts tell what each
	/// enables.
	/// </summary>
	public enum EnapiEncryptionMode : byte
	{
		[Description("No encryption enabled")]
		A = 0,
		[Description("Enabled for configuration")]
		B,
		[Description("Enabled: OMS time sync")]
		C,
		[Description("Enabled: OMS time sync and configuration")]
		D
	}

	public enum EnapiHttpPostContentType : byte
	{
		[Description("application/octet-stream")]
		ApplicationOctetStream = 0,
		[Description("multipart/formdata")]
		MultipartFormdata
	}

	/// <summary>
	/// Starts at 1, so 0 matches no member; A is 0x01 and B is 0x02.
	/// </summary>
	public enum EnapiMbusFrameOutputFormat : byte
	{
		[Description("A - Valid for output S/T/C")]
		A = 0x01,
		[Description("B - Valid for output C")]
		B = 0x02
	}

	/// <summary>
	/// One input code, TC at 2, stands where EnapiMbusModeOutputType has separate T (2) and C (3);
	/// NA is 0xFF in both enums.
	/// </summary>
	public enum EnapiMbusModeInputType : byte
	{
		S = 0x01,
		TC = 0x02,
		NA = 0xFF
	}

	public enum EnapiMbusModeOutputType : byte
	{
		S = 0x01,
		T = 0x02,
		C = 0x03,
		NA = 0xFF
	}

	/// <summary>
	/// Explicit codes 0 to 3, with 0 named for no pulse mode.
	/// </summary>
	public enum EnapiPulseMethod : byte
	{
		No_PULSE_MODE_ENABLED = 0x00,
		TWO_S_COMPLIMENT = 0x01,
		ADD_CONSTANT_VALUE = 0x02,
		SAVE_METER_VALUES_AT_ON_SWITCH = 0x03
	}

	public enum EnapiRandomUploadValue : byte
	{
		[Description("Disabled")]
		Disabled = 0,
		[Description("Enabled")]
		Enabled
	}

}
