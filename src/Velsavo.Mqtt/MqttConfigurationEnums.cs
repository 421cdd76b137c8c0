/*
 * Options for an MQTT connection: the TLS version, the QoS delivery level and the kind of topic,
 * with the first two carrying display text in Description attributes.
 */
using System.ComponentModel;

namespace Velsavo.Mqtt
{
	public enum MqttConfigurationTls
	{
		[Description("No TLS")]
		NONE,
		[Description("TLS 1.0")]
		TLS1_0,
		[Description("TLS 1.1")]
		TLS1_1,
		[Description("TLS 1.2")]
		TLS1_2,
		[Description("TLS 1.3")]
		TLS1_3
	}

	public enum MqttConfigurationQoS
	{
		[Description("At most once (QoS 0)")]
		AtMostOnce,
		[Description("At least once (QoS 1)")]
		AtLeastOnce,
		[Description("Exactly once (QoS 2)")]
		ExactlyOnce
	}

	public enum MqttConfigurationTopicType
	{
		UNKNOWN,
		DATA,
		INDICATION,
		CONFIG,
		RESPONSE,
		EXTENSION
	}
}
