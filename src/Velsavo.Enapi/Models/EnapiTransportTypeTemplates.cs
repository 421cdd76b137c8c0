/*
 * Groups one template per transport type, MQTT, FTP and HTTP; any of them may be left null.
 */
namespace Velsavo.Enapi.Models
{
	public class EnapiTransportTypeTemplates
	{
		public EnapiMqttTransportTypeTemplate MqttTransportTypeTemplate { get; set; }
		public EnapiFtpTransportTypeTemplate FtpTransportTypeTemplate { get; set; }
        public EnapiHttpTransportTypeTemplate HttpTransportTypeTemplate { get; set; }
	}
}
