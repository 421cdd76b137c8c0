/*
 * Adds the bridge identification number, read from its fabrication-number record, to the
 * received-data event arguments.
 */
using Velsavo.Enapi;
using Velsavo.Enapi.Models;
using Velsavo.Mbus.Models;

namespace Velsavo.Mqtt
{
	public class EnapiMqttCommunicatorReceivedDataEventArgs : EnapiCommunicatorReceivedDataEventArgs
	{
		#region Public properties

		public string                           BridgerIdentificationNumber         { get; set; }

		#endregion
	}
}
