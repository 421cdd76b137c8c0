using System;
using System.Linq;
using Velsavo.Mbus.Models;

namespace Velsavo.Mbus
{
	public class WmbusPacket
	{
		/// <summary>
		/// First 10 bytes of wM-Bus packet, before transport layer header bytes
		/// </summary>
		public MbusLinkHeader LinkHeader { get; set; }

		/// <summary>
		/// Second part (long/short) of wM-Bus packet, after link layer payload but before application layer data bytes
		/// </summary>
		public MbusTransportHeader TransportHeader { get; set; }

		/// <summary>
		/// Application layer protocol data unit (APDU) bytes, data after Transport header bytes but before CRC16
		/// </summary>
		public byte[] PayloadBytes { get; set; }

		/// <summary>
		/// Packet bytes: Link + Transport + Payload (but no length byte and no checksums)
		/// </summary>
		public byte[] PacketBytes { get; set; }


		public UInt32 PacketLength
		{
			get
			{
				// The link header's length wins over PacketBytes, even if the two disagree.
				if( LinkHeader != null )
				{
					return LinkHeader.PacketLength + 1;
				}

				if( PacketBytes == null )
				{
					return 0;
				}

				return Convert.ToUInt32( PacketBytes.Length );
			}
		}

		public byte[] ToBytes()
		{
			if( LinkHeader == null || TransportHeader == null )
			{
				// Without both headers, this returns a copy of PacketBytes, or null if it is null.
				return CloneBytes( PacketBytes );
			}

			// A null payload encodes as zero bytes.
			var payloadBytes = PayloadBytes ?? new byte[0];

			using( var stream = new System.IO.MemoryStream() )
			{
				var linkHeaderBytes = MbusHelper.EncodeLinkHeader( LinkHeader );
				stream.Write( linkHeaderBytes, 0, linkHeaderBytes.Length );

				var transportHeaderBytes = MbusHelper.EncodeTransportHeader( TransportHeader );
				stream.Write( transportHeaderBytes, 0, transportHeaderBytes.Length );

				stream.Write( payloadBytes, 0, payloadBytes.Length );

				var generatedBytes = stream.ToArray();

				// When PacketBytes is longer than the re-encoded headers plus payload, its
				// trailing bytes are appended at the stream end. For example, 40 source bytes
				// against 38 generated bytes keeps the last 2. A shorter or equal source adds
				// nothing.
				if( PacketBytes != null && PacketBytes.Length > generatedBytes.Length )
				{
					// Remaining byte(s) in source, ex. CRC bytes
					stream.Write( PacketBytes, generatedBytes.Length, PacketBytes.Length - generatedBytes.Length );
				}

				return stream.ToArray();
			}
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
