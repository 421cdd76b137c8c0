/*
 * Carries one decoded frame to subscribers: its headers and bytes, the link source, the receive
 * time, and radio details from trailing optional bytes.
 */
using System;
using Velsavo.Mbus.Models;
using Velsavo.Enapi.Models;

namespace Velsavo.Enapi
{
	public class EnapiCommunicatorReceivedDataEventArgs : EventArgs
	{
		public DateTime Received { get; set; }

		public EnapiDataSource Source { get; set; }

		//!Raw!
		public MbusLinkHeader LinkHeader { get; set; }
		public MbusTransportHeader TransportHeader { get; set; }
		public byte[] PacketBytes { get; set; }
		public byte[] PayloadBytes { get; set; }

		/// <summary>
		/// The serial communicator leaves RSSI, MbusMode, FrameFormat and FrequencyError null when
		/// fewer than four trailing bytes follow the frame.
		/// </summary>
		public int? RSSI { get; set; }

		public EnapiMbusModeOutputType? MbusMode { get; set; }
		public EnapiMbusFrameOutputFormat? FrameFormat { get; set; }
		public int? FrequencyError { get; set; }
		public EnapiDataExtraRoutingHeader RoutingHeader { get; set; }
	}


}
