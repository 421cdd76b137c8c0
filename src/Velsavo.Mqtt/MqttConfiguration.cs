/*
 * Holds the broker endpoint, TLS and certificate settings, credentials, QoS, the device
 * identification number and one topic for each purpose. GetTopic maps a topic kind to its
 * property, and HasTopic treats null or empty as not configured. GetTopicType sorts an incoming
 * topic by testing the configured filters in a fixed order: RESPONSE, INDICATION, DATA, EXTENSION;
 * the first match wins. CONFIG is never tested there, because it is only published to. Clone
 * copies every property into a new instance.
 */
using System;

using Velsavo.Helpers;

using log4net;

using MQTTnet;

namespace Velsavo.Mqtt
{
	public class MqttConfiguration : ICloneable
	{
		/// <summary>
		/// Log
		/// </summary>
		private static readonly ILog            Logger                          = LogManager.GetLogger(typeof(MqttConfiguration));

		#region Public properties

		public string                           Host                            { get; set; }
		public int                              Port                            { get; set; }
		public MqttConfigurationTls             Tls                             { get; set; }
		public string                           CertificatePfxFile              { get; set; }
		public string                           CertificatePfxPassword          { get; set; }
		public MqttConfigurationQoS             QoS                             { get; set; }
		/// <summary>
		/// Copied into the communicator when topics are subscribed; outgoing query packets are
		/// addressed with it.
		/// </summary>
		public string                           IdentificationNumber            { get; set; }  
		public string                           Username                        { get; set; }
		public string                           Password                        { get; set; }  
		public string                           DataTopic                       { get; set; }
		public string                           IndicationTopic                 { get; set; }
		/// <summary>
		/// The only topic that is published to; it is never subscribed and is never matched by
		/// GetTopicType.
		/// </summary>
		public string                           ConfigTopic                     { get; set; }
		public string                           ResponseTopic                   { get; set; }
		public string                           ExtensionTopic                  { get; set; }

		/// <summary>
		/// Returns null for UNKNOWN and for any kind that has no case here; a configured property
		/// may still be an empty string.
		/// </summary>
		public string GetTopic(MqttConfigurationTopicType type)
		{
			string topic                        = null;

			switch (type)
			{
				case MqttConfigurationTopicType.DATA:
					topic                       = DataTopic;
					break;

				case MqttConfigurationTopicType.INDICATION:
					topic                       = IndicationTopic;
					break;

				case MqttConfigurationTopicType.CONFIG:
					topic                       = ConfigTopic;
					break;

				case MqttConfigurationTopicType.RESPONSE:
					topic                       = ResponseTopic;
					break;

				case MqttConfigurationTopicType.EXTENSION:
					topic                       = ExtensionTopic;
					break;
			}

			return topic;
		}

		#endregion

		#region Public methods
		
		/// <summary>
		/// True only when the topic for that kind is neither null nor empty.
		/// </summary>
		public bool HasTopic(MqttConfigurationTopicType type)
		{
			return !string.IsNullOrEmpty(GetTopic(type));
		}

		/// <summary>
		/// Returns false with UNKNOWN when no configured filter matches. Because the first match
		/// wins, overlapping filters depend on the order. Example: with RESPONSE set to "a/#" and
		/// DATA set to "a/data", the topic "a/data" is classed as RESPONSE.
		/// </summary>
		public bool GetTopicType(string topic, out MqttConfigurationTopicType foundTopicType)
		{
			foundTopicType                      = MqttConfigurationTopicType.UNKNOWN;

			/*
			 * RESPONSE TOPIC
			 */
			if (foundTopicType == MqttConfigurationTopicType.UNKNOWN)
			{
				if (HasTopic(MqttConfigurationTopicType.RESPONSE))
				{
					string configTopic                          = GetTopic(MqttConfigurationTopicType.RESPONSE);
					// Compare takes the received topic first and the configured filter second, so
					// wildcards in the configured topic are applied.
					if (MqttTopicFilterComparer.Compare(topic, configTopic) == MqttTopicFilterCompareResult.IsMatch)
					{
						foundTopicType                          = MqttConfigurationTopicType.RESPONSE;
					}
				}
			}

			/*
			 * INDICATION TOPIC
			 */
			if (foundTopicType == MqttConfigurationTopicType.UNKNOWN)
			{
				if (HasTopic(MqttConfigurationTopicType.INDICATION))
				{
					string configTopic                      = GetTopic(MqttConfigurationTopicType.INDICATION);
					if (MqttTopicFilterComparer.Compare(topic, configTopic) == MqttTopicFilterCompareResult.IsMatch)
					{
						foundTopicType                      = MqttConfigurationTopicType.INDICATION;
					}
				}
			}

			/*
			 * DATA TOPIC
			 */
			if (foundTopicType == MqttConfigurationTopicType.UNKNOWN)
			{
				if (HasTopic(MqttConfigurationTopicType.DATA))
				{
					string configTopic                      = GetTopic(MqttConfigurationTopicType.DATA);
					if (MqttTopicFilterComparer.Compare(topic, configTopic) == MqttTopicFilterCompareResult.IsMatch)
					{
						foundTopicType                      = MqttConfigurationTopicType.DATA;
					}
				}
			}

			/*
			 * EXT INDICATION
			 */
			if (foundTopicType == MqttConfigurationTopicType.UNKNOWN)
			{
				if (HasTopic(MqttConfigurationTopicType.EXTENSION))
				{
					string configTopic                      = GetTopic(MqttConfigurationTopicType.EXTENSION);
					if (MqttTopicFilterComparer.Compare(topic, configTopic) == MqttTopicFilterCompareResult.IsMatch)
					{
						foundTopicType                      = MqttConfigurationTopicType.EXTENSION;
					}
				}
			}

			return (foundTopicType != MqttConfigurationTopicType.UNKNOWN);
		}

		#endregion

		#region System.Object overrides

		public override string ToString()
		{
			// Example result: "12345678@broker:8883, " followed by the QoS description; the TLS
			// description is added only when TLS is not NONE.
			string str                          = $"{IdentificationNumber}@{Host}:{Port}, {EnumHelper.GetDescriptionFromEnumValue(QoS)}";

			/*
			 * Add TLS setings
			 */
			if (Tls != MqttConfigurationTls.NONE)
			{
				str                             += $", {EnumHelper.GetDescriptionFromEnumValue(Tls)}";
			}

			return str;
		}

		#endregion

		#region System.ICloneable

		/// <summary>
		/// Builds a new instance with every property copied, so later changes to the clone's
		/// properties do not affect the original.
		/// </summary>
		public object Clone()
		{
			return new MqttConfiguration
			{
				Host                            = Host,
				Port                            = Port,
				Tls                             = Tls,
				CertificatePfxFile              = CertificatePfxFile,
				CertificatePfxPassword          = CertificatePfxPassword,
				QoS                             = QoS,
				IdentificationNumber            = IdentificationNumber,
				Username                        = Username,
				Password                        = Password,
				DataTopic                       = DataTopic,
				IndicationTopic                 = IndicationTopic,
				ConfigTopic                     = ConfigTopic,
				ResponseTopic                   = ResponseTopic,
				ExtensionTopic                  = ExtensionTopic,
			};
		}

		#endregion
	}
}
