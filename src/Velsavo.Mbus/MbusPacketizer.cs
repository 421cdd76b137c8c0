using Velsavo.Mbus.Models;
using log4net;
using System;
using System.IO;
using System.Threading;

// When working with wM-Bus packets:
// https://www.telit.com/wp-content/uploads/2021/01/CM3311-MBUS-CI-Class-Data.pdf

// wM-Bus testing:
// https://raspberrypi.stackexchange.com/questions/56201/receive-wireless-m-bus-messages-with-rtlsdr-and-rtl-wmbus

// How does M-bus over air work?
// https://www.silabs.com/development-tools/wireless/wireless-m-bus-technology#overview?tab=overview

// General info and packet composition:
// https://www.infineon.com/dgdl/Infineon-Whitepaper_2015-02-WMB-WP-v01_01-EN.pdf?fileId=5546d46250f730450150f791836800b2

namespace Velsavo.Mbus
{
	[Serializable]
	public class MbusPacketizerGeneratedPacketEventArgs : EventArgs
	{
		public byte[] PacketBytes { get; set; }
	}

	[Serializable]
	public class MbusPacketizerReceivedPacketEventArgs : EventArgs
	{
		public MbusPacket Packet { get; set; }
	}

	/// <summary>
	/// Collects bytes from the transport in ResponseBuffer and turns them into MbusPacket objects.
	/// Every read or write of the buffer happens while holding ProcessingReceivedData.
	/// </summary>
	public class MbusPacketizer : IDisposable
	{
		private static readonly ILog Logger = LogManager.GetLogger( typeof( MbusPacketizer ) );

		/// <summary>
		/// For generating packets
		/// </summary>
		public event EventHandler<MbusPacketizerGeneratedPacketEventArgs> OnGeneratedPacketEvent;

		/// <summary>
		/// For decoding/received packets
		/// </summary>
		public event EventHandler<MbusPacketizerReceivedPacketEventArgs> OnReceivedPacketEvent;

		private MemoryStream ResponseBuffer;

		/// <summary>
		/// Used as a mutex, with one slot. Appending and decoding take it so the two never touch
		/// ResponseBuffer at the same time.
		/// </summary>
		private readonly Semaphore ProcessingReceivedData = new Semaphore( 1, 1 );

		public MbusPacketizer()
		{
			ResponseBuffer = new MemoryStream();
		}

		/// <summary>
		/// Dispose resources and unsubscribe from events etc.
		/// </summary>
		public void Dispose()
		{
			// Clearing the handler lists stops this object from keeping subscribers reachable.
			OnGeneratedPacketEvent = null;
			OnReceivedPacketEvent = null;
		}

		public MbusPacket GenerateRequestClass2DataPacket(byte address)
		{
			return GenerateShortFrame( 0x5b, address );
		}

		/// <summary>
		/// Short frame on the wire: start 0x10, C, A, checksum, stop. That is 5 bytes for any C and
		/// A.
		/// </summary>
		private MbusPacket GenerateShortFrame( byte controlCommand, byte address )
		{
			var stream = new MemoryStream();

			stream.WriteByte( controlCommand );
			stream.WriteByte( address );

			return GeneratePacket( 0x10, stream.ToArray() );
		}

		/// <summary>
		/// data must hold at least two bytes, because data[0] and data[1] become the C and A fields
		/// below.
		/// </summary>
		private MbusPacket GeneratePacket( byte start, byte[] data )
		{
			Logger.Info( "Raw packet; data = " + ( data?.Length ?? 0 ) + " bytes" );

			var stream = new MemoryStream();

			stream.WriteByte( start ); // Short start byte
			stream.Write( data, 0, data.Length ); // C-Field and A-Field
			// The checksum covers only the data bytes, not the start byte.
			stream.WriteByte( MbusHelper.CalculateChecksum( data ) );
			stream.WriteByte( MbusHelper.FRAME_STOP_BYTE ); // Stop byte 0x16 => End

			var bytes = stream.ToArray();

			// Subscribers get the full wire frame, including the start, checksum and stop bytes.
			OnGeneratedPacketEvent?.Invoke( this, new MbusPacketizerGeneratedPacketEventArgs()
			{
				PacketBytes = bytes
			} );

			// PacketBytes holds only the data (C and A). FrameBytes holds the complete frame.
			return new MbusPacket()
			{
				StartField = start,
				CField = data[0],
				AField = data[1],
				PacketBytes = data,
				FrameBytes = bytes
			};
		}

		/// <summary>
		/// Process received data from the physical transport/communcator (ex. serial port or TCP socket)
		/// </summary>
		/// <param name="dataBytes"></param>
		public MbusPacket ProcessReceivedData( byte[] dataBytes )
		{
			// Appending and decoding happen under one acquisition, so no other caller can decode
			// in between. At most one packet comes back per call.
			ProcessingReceivedData.WaitOne();
			MbusPacket packet = null;
			try
			{
				AppendReceivedDataToBuffer( dataBytes );
				packet = ProcessReceivedBuffer();
			}
			finally
			{
				ProcessingReceivedData.Release();
			}
			return packet;
		}

		public void AppendReceivedData( byte[] dataBytes )
		{
			ProcessingReceivedData.WaitOne();
			try
			{
				AppendReceivedDataToBuffer( dataBytes );
			}
			finally
			{
				ProcessingReceivedData.Release();
			}
		}

		/// <summary>
		/// Pairs with AppendReceivedData. Call it repeatedly while it returns true to drain frames
		/// that are already buffered.
		/// </summary>
		public bool TryProcessReceivedData( out MbusPacket packet )
		{
			ProcessingReceivedData.WaitOne();
			try
			{
				packet = ProcessReceivedBuffer();
				return packet != null;
			}
			finally
			{
				ProcessingReceivedData.Release();
			}
		}

		private void AppendReceivedDataToBuffer( byte[] dataBytes )
		{
			// Null or empty input leaves the buffer untouched.
			if( dataBytes == null || dataBytes.Length == 0 )
			{
				return;
			}

			ResponseBuffer.Write( dataBytes, 0, dataBytes.Length );
		}

		private MbusPacket ProcessReceivedBuffer()
		{
			var packetBytes = MbusHelper.DecodePacket( ResponseBuffer );
			// A null or empty decode result is reported as no packet.
			if( packetBytes == null || packetBytes.Length == 0 )
			{
				return null;
			}

			return ProcessDecodedPacket( packetBytes, null );
		}

		/// <summary>
		/// Process a M-Bus packet/frame from a subsequent source, ex. from an older capture file.
		/// </summary>
		/// <param name="packetBytes"></param>
		/// <param name="offset"></param>
		public MbusPacket ProcessPacket( byte[] packetBytes, uint offset = 0 )
		{
			// Sanity length check
			if( packetBytes == null || ( packetBytes.Length - offset ) < 6 )
			{
				return null;
			}

			// M-Bus packet restricitons/validation
			if( packetBytes[offset] != MbusHelper.FRAME_START_BYTE )
			{
				return null;
			}

			// Both length bytes must match. The one exception is a first byte of 0xFF, where the
			// two are added: FF 05 gives 260.
			var lenByte = packetBytes[offset + 1];
			var lenByte2 = packetBytes[offset + 2];

			var packetDataLength = Convert.ToInt32( lenByte );
			if( lenByte != lenByte2 )
			{
				if( lenByte == 0xff )
				{
					packetDataLength = Convert.ToInt32( lenByte ) + Convert.ToInt32( lenByte2 );
				}
				else
				{
					Logger.Warn( "Unexpected length-byte header contents" );
					return null;
				}
			}

			// From "data" field to stop field (exclusive)
			var totalLength = Convert.ToUInt32( 6 + packetDataLength );

			if( ( packetBytes.Length - offset ) < totalLength )
			{
				return null;
			}

			// Checksum is located after the "data" field
			var checksumOffset = offset + 4 + Convert.ToUInt32( packetDataLength );
			var inputChecksum = packetBytes[checksumOffset];
			// The checksum is computed over the L data bytes starting at offset+4.
			var calculatedChecksum = MbusHelper.CalculateChecksum( packetBytes, Convert.ToInt32( offset + 4 ), packetDataLength );

			if( packetBytes[checksumOffset + 1] != MbusHelper.FRAME_STOP_BYTE || inputChecksum != calculatedChecksum )
			{
				Logger.Warn( "Invalid M-Bus packet checksum or stop byte" );
				return null;
			}

			// The decoded bytes start at the C field.
			var decodedPacketBytes = new byte[packetDataLength];
			Array.Copy( packetBytes, offset + 4, // Skip |0x68|LL|LL|0x68| header fields when decoding packet
				decodedPacketBytes, 0, packetDataLength );

			var frameBytes = new byte[totalLength];
			Array.Copy( packetBytes, offset, frameBytes, 0, totalLength );

			return ProcessDecodedPacket( decodedPacketBytes, frameBytes );
		}

		/// <summary>
		/// packetBytes begins with C and A, and the transport header starts at index 2. Whatever
		/// follows the header is the payload. Example: 10 bytes with a 4-byte header leaves a
		/// 4-byte payload.
		/// </summary>
		private MbusPacket ProcessDecodedPacket( byte[] packetBytes, byte[] frameBytes )
		{
			if( packetBytes == null || packetBytes.Length < 2 )
			{
				return null;
			}

			var cField = packetBytes[0];
			var aField = packetBytes[1];

			// Long-transport header checks
			// 					SND-NKE: C = 0x40, A = whatever										-> No data in reply		
			// 					RSP_UD: C = 0x08 or 0x18, A = MBUS_MBUSADDR_BYTE_UNCONFIGURED			-> M-Bus data in reply
			// 					SND_UD: C = 0x53 or 0x73, A = MBUS_MBUSADDR_BYTE_UNCONFIGURED			-> M-Bus Data in master control frame
			var transportHeader = MbusHelper.DecodeTransportHeader( packetBytes, 2 );
			if( transportHeader == null )
			{
				return null;
			}
			// The comparison is done as long so an oversized header returns null here, instead of
			// wrapping the uint subtraction below.
			if( ( long )packetBytes.Length < 2L + transportHeader.HeaderSize )
			{
				Logger.Warn( "Packet too short for transport header" );
				return null;
			}
			var payloadLength = Convert.ToUInt32( packetBytes.Length ) - ( 2 + transportHeader.HeaderSize );
			var payloadBytes = new byte[payloadLength];
			Array.Copy( packetBytes, 2 + transportHeader.HeaderSize, payloadBytes, 0, payloadLength );

			var packet = new MbusPacket()
			{
				AField = aField,
				CField = cField,

				TransportHeader = transportHeader,

				PayloadBytes = payloadBytes,

				PacketBytes = packetBytes,
				FrameBytes = frameBytes
			};

			// Raised on both paths. FrameBytes is null when the packet came from ResponseBuffer.
			OnReceivedPacketEvent?.Invoke( this, new MbusPacketizerReceivedPacketEventArgs()
			{
				Packet = packet
			} );

			return packet;
		}

		public int ProcessPayload( byte[] payload )
		{
			return 0;
		}
	}
}
