/*
 * Holds one wired M-Bus packet and turns it back into frame bytes. ToBytes takes one of three
 * paths: a short frame when StartField is 0x10, a long frame built from the packet bytes, or a
 * copy of FrameBytes when no packet bytes can be produced. A long frame is the start byte, two
 * length bytes, the start byte again, the packet bytes, a checksum and the stop byte.
 */
using System;
using System.IO;
using Velsavo.Mbus.Models;

namespace Velsavo.Mbus
{
	public class MbusPacket
	{
		public byte StartField { get; set; } = MbusHelper.FRAME_START_BYTE;

		/// <summary>
		/// C-Field or control frame
		/// </summary>
		public byte CField { get; set; }

		/// <summary>
		/// A-field or address
		/// </summary>
		public byte AField { get; set; }

		public MbusTransportHeader TransportHeader { get; set; }

		public byte[] PayloadBytes { get; set; }

		/// <summary>
		/// Packet bytes, including C-Field, A-Field and transport header
		/// MBus packet
		/// </summary>
		public byte[] PacketBytes { get; set; }

		/// <summary>
		/// Frame, start + A-Field + C-Field + Packet etc.
		/// </summary>
		public byte[] FrameBytes { get; set; }

		/// <summary>
		/// Serializes the packet again on every read, so this is the full frame length, not the
		/// packet length. For example, a short frame with two packet bytes gives 5.
		/// </summary>
		public UInt32 PacketLength
		{
			get
			{
				var data = ToBytes();
				if( data == null )
				{
					return 0;
				}
				return Convert.ToUInt32( data.Length );
			}
		}


		public byte[] ToBytes()
		{
			// Short frame handling
			if (StartField == 0x10)
			{
				return ToShortFrameBytes();
			}

			// Null means neither TransportHeader nor PacketBytes is set, so the stored FrameBytes
			// is copied back unchanged, and a null FrameBytes gives null.
			var decodedPacketBytes = GetDecodedPacketBytes();
			if( decodedPacketBytes == null )
			{
				return CloneBytes( FrameBytes );
			}

			using( var stream = new MemoryStream() )
			{
				WriteLengthHeader( stream, decodedPacketBytes.Length );

				stream.Write( decodedPacketBytes, 0, decodedPacketBytes.Length );
				stream.WriteByte( MbusHelper.CalculateChecksum( decodedPacketBytes ) );
				stream.WriteByte( MbusHelper.FRAME_STOP_BYTE );

				return stream.ToArray();
			}
		}

		private byte[] ToShortFrameBytes()
		{
			// Short frame: Start(0x10), C-Field, A-Field, Checksum, Stop(0x16)
			var data = PacketBytes ?? new byte[] { CField, AField };
			using (var stream = new MemoryStream())
			{
				stream.WriteByte(StartField); // Start
				stream.Write(data, 0, data.Length); // C-Field and A-Field
				stream.WriteByte(MbusHelper.CalculateChecksum(data)); // Checksum
				stream.WriteByte(MbusHelper.FRAME_STOP_BYTE); // Stop
				return stream.ToArray();
			}
		}

		/// <summary>
		/// PacketBytes is used as it stands only while TransportHeader is null. Once a header is
		/// set, the bytes are rebuilt from CField, AField, the encoded header and PayloadBytes, and
		/// PacketBytes is ignored.
		/// </summary>
		private byte[] GetDecodedPacketBytes()
		{
			if( TransportHeader == null && PacketBytes != null )
			{
				return CloneBytes( PacketBytes );
			}

			if( TransportHeader == null )
			{
				return null;
			}

			var transportHeaderBytes = MbusHelper.EncodeTransportHeader( TransportHeader );
			var payloadBytes = PayloadBytes ?? new byte[0];

			using( var packetStream = new MemoryStream() )
			{
				packetStream.WriteByte( CField );
				packetStream.WriteByte( AField );
				packetStream.Write( transportHeaderBytes, 0, transportHeaderBytes.Length );
				packetStream.Write( payloadBytes, 0, payloadBytes.Length );

				return packetStream.ToArray();
			}
		}

		/// <summary>
		/// 20 bytes gives start, 0x14, 0x14, start, and 300 bytes gives start, 0xff, 45, start,
		/// which matches how ProcessPacket adds 0xff to the second length byte. Above 510 bytes,
		/// Convert.ToByte throws OverflowException.
		/// </summary>
		private static void WriteLengthHeader( MemoryStream stream, int dataLength )
		{
			stream.WriteByte( MbusHelper.FRAME_START_BYTE );
			if( dataLength > 255 )
			{
				stream.WriteByte( 0xff );
				stream.WriteByte( Convert.ToByte( dataLength - 255 ) );
			}
			else
			{
				stream.WriteByte( Convert.ToByte( dataLength ) );
				stream.WriteByte( Convert.ToByte( dataLength ) );
			}
			stream.WriteByte( MbusHelper.FRAME_START_BYTE );
		}

		private static byte[] CloneBytes( byte[] bytes )
		{
			if( bytes == null )
			{
				return null;
			}

			var ret = new byte[bytes.Length];
			Array.Copy( bytes, ret, bytes.Length );
			return ret;
		}
	}
}
