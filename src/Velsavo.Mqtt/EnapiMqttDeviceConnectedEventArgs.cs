/*
 * Carries the identity read from an ACC-NR packet's long transport header when OnDeviceConnected
 * is raised.
 */
using System;

using Velsavo.Mbus.Models;

namespace Velsavo.Mqtt
{
	public class EnapiMqttDeviceConnectedEventArgs : EventArgs
	{
		#region Public properties

		public string       IdentificationNumber            { get; set; }
		public string       ManufacturerCode                { get; set; }
		public byte         Version                         { get; set; }
		public MbusDeviceType DeviceType                    { get; set; }

		#endregion
	}
}
