using Velsavo.Mbus.Models;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;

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
	public class WmbusPacketizerReceivedPacketEventArgs : EventArgs
	{
		public WmbusPacket Packet { get; set; }
	}

	/// <summary>
	/// Generated wM-Bus packets takes this form:
	/// 
	/// ----------- Link header ---------------------------------------- + - Tr layer - + ---- APDU ----
	/// |Length|C-field|Manufacturer code|Identification number|Version|Device type|CI-field|Transport layer|Application data|CRC16|
	/// 
	/// |0x47|0x44|0xA5|0x78|0x08|0x34|0x12|0x50|0x48|0x9E|0xBA|0x72...
	///      |88{      manufacturer..                                      }{cfgwrd }
	/// version 0x08
	/// 
	/// </summary>
	public class WmbusPacketizer : IDisposable
	{
		private static readonly ILog Logger = LogManager.GetLogger( typeof( WmbusPacketizer ) );

		/// <summary>
		/// For decoding/received packets
		/// </summary>
		public event EventHandler<WmbusPacketizerReceivedPacketEventArgs> OnReceivedPacketEvent;

		/// <summary>
		/// Per meter, the transport headers seen in the last few seconds with their receive time,
		/// used to drop repeated copies of a packet.
		/// </summary>
		private class CachedReceivedPacketList
		{
			private List<ReceivedPacket> ReceivedPackets { get; set; } = new List<ReceivedPacket>();

			private class ReceivedPacket
			{
				internal DateTime Received { get; set; }
				internal MbusTransportHeader TransportHeader { get; set; }

				public override string ToString()
				{
					return $"Received @ {Received}, {TransportHeader}";
				}
			}

			public CachedReceivedPacketList()
			{
				ReceivedPackets = new List<ReceivedPacket>();
			}

			public Int32 Size()
			{
				return ReceivedPackets.Count;
			}

			/// <summary>
			/// Flush old cached packet to prevent indefinite growth of received packet cache
			/// </summary>
			internal void FlushOldPackets()
			{
				FlushOldPackets( 10 );
			}

			/// <summary>
			/// A call with no argument binds to the parameterless overload, which uses the same 10
			/// seconds.
			/// </summary>
			internal void FlushOldPackets( int nbrOfValidSeconds = 10 )
			{
				FlushOldPackets( TimeSpan.FromSeconds( nbrOfValidSeconds ) );
			}

			/// <summary>
			/// Keeps only packets received strictly after now minus validSpan; Received is stamped
			/// by the same DateTime.Now clock.
			/// </summary>
			internal void FlushOldPackets( TimeSpan validSpan )
			{
				var validPackets = new List<ReceivedPacket>();
				var now = DateTime.Now;
				var deadlineTime = now.Subtract( validSpan );

				foreach( var packet in ReceivedPackets )
				{
					if( packet.Received.CompareTo( deadlineTime ) > 0 )
					{
						validPackets.Add( packet );
					}
				}

				ReceivedPackets = validPackets;
			}

			/// <summary>
			/// A null header is stored too, but HasReceivedPacket never matches it.
			/// </summary>
			internal bool AddReceivedPacket( MbusTransportHeader transportHeader )
			{
				ReceivedPackets.Add( new ReceivedPacket()
				{
					Received = DateTime.Now,
					TransportHeader = transportHeader
				} );

				return false;
			}

			/// <summary>
			/// Matches on access number alone; a null query or stored header never matches.
			/// </summary>
			internal bool HasReceivedPacket( MbusTransportHeader transportHeader )
			{
				foreach( var packet in ReceivedPackets )
				{
					if( packet.TransportHeader != null && transportHeader?.CompareTo( packet.TransportHeader ) == 0 )
					{
						return true;
					}
				}
				return false;
			}
		}


		public WmbusPacketizerTransportHeaderGeneration TransportHeaderGeneration { get; set; }
			= WmbusPacketizerTransportHeaderGeneration.LongIfEncrypted;

		/// <summary>
		/// Cached received wM-Bus packets. Should be able to be flushed / purged of "old" packets
		/// </summary>
		private SortedDictionary<MbusLinkHeader, CachedReceivedPacketList> CachedReceivedPackets { get; set; }
			= new SortedDictionary<MbusLinkHeader, CachedReceivedPacketList>();



		public byte LastGeneratedAccessNumber { get; private set; }


		public WmbusPacketizer()
		{
			// Random.Next(0xff) yields 0–254 and GeneratePacket increments before use, so the
			// first access number is 1–255; after 255 the byte wraps to 0.
			LastGeneratedAccessNumber = Convert.ToByte( new Random().Next( 0xff ) );
		}

		/// <summary>
		/// Dispose resources and unsubscribe from events etc.
		/// </summary>
		public void Dispose()
		{
			// Drops every subscriber; nothing else is held.
			OnReceivedPacketEvent = null;
		}

		/// <summary>
		/// Generate an encrypted/secured wM-Bus SND_UD packet based on input data and a specific key. Reference document EN 13757-4;2013.
		/// </summary>
		/// <param name="identificationNumber"></param>
		/// <param name="payload">Plain text data to be secured</param>
		/// <param name="keyBytes"></param>
		/// <returns></returns>
		public WmbusPacket GenerateSendUserDataPacket(
			string identificationNumber, byte[] payload, byte[] keyBytes = null )
		{
			// The two public generators differ only in the C-field byte.
			return GeneratePacket( 0x43, identificationNumber, payload, keyBytes );
		}

		/// <summary>
		/// Generate an encrypted/secured wM-Bus SND_NR packet based on input data and a specific key. Reference document EN 13757-4;2013.
		/// </summary>
		/// <param name="identificationNumber"></param>
		/// <param name="payload">Plain text data to be secured</param>
		/// <param name="keyBytes"></param>
		/// <returns></returns>
		public WmbusPacket GenerateSendNoReplyPacket(
			string identificationNumber, byte[] payload, byte[] keyBytes = null )
		{
			return GeneratePacket( 0x44, identificationNumber, payload, keyBytes );
		}

		/// <summary>
		/// The link header always carries the fixed manufacturer and identification set below;
		/// identificationNumber is written only into a long transport header.
		/// </summary>
		private WmbusPacket GeneratePacket( byte controlCommand, string identificationNumber, byte[] payload, byte[] keyBytes = null )
		{
			LastGeneratedAccessNumber++;

			var linkHeader = new MbusLinkHeader()
			{
				ControlField = controlCommand,
				ManufacturerCode = "LAS",
				IdentificationNumber = "0a0a0a0a",
				Version = 0,
				DeviceType = MbusDeviceType.OTHER
			};

			MbusTransportHeader transportHeader = null;

			// Header generation strategy dependant on security level, if encrypted use Long header.
			bool useLongHeaderGeneration = false;
			// Long always uses the long header, LongIfEncrypted only when a key is given; any
			// other setting keeps the short header.
			switch( TransportHeaderGeneration )
			{
				case WmbusPacketizerTransportHeaderGeneration.Long:
					{
						useLongHeaderGeneration = true;
						break;
					}

				case WmbusPacketizerTransportHeaderGeneration.LongIfEncrypted:
					{
						if( keyBytes != null )
						{
							useLongHeaderGeneration = true;
						}
						break;
					}
			}

			if( useLongHeaderGeneration == true )
			{
				transportHeader = new MbusLongTransportHeader()
				{
					NWK = ( byte )MbusNWK.SndNK,
					ManufacturerCode = "LAS",
					IdentificationNumber = identificationNumber,
					AccessNumber = LastGeneratedAccessNumber,
					Mode = 0,
					NbrOfEncryptedBlocks = 0,
					DeviceType = MbusDeviceType.WILDCARD,
					Version = 0xff
				};
			}
			else
			{
				transportHeader = new MbusTransportHeader()
				{
					NWK = ( byte )MbusNWK.VariableLongFormat,
					AccessNumber = LastGeneratedAccessNumber,
					Mode = 0,
					NbrOfEncryptedBlocks = 0,
				};
			}

			// Application/payload bytes
			var stream = new MemoryStream();

			// Magic bytes to indicate start of application layer for encrypted packets, 
			// and it acts as verification of sucessful decryption.
			stream.WriteByte( 0x2f );
			stream.WriteByte( 0x2f );
			stream.WriteByte( 0x0f );
			stream.WriteByte( 0x7f );

			if( payload != null )
			{
				stream.Write( payload, 0, payload.Length );
			}

			var payloadOrEncryptedPayloadBytes = stream.ToArray();
			// EncryptData sees both headers while Mode and NbrOfEncryptedBlocks are still 0, since
			// they are set only after it returns.
			if( keyBytes != null )
			{
				int nbrOfEncryptedBlocks = 0;
				payloadOrEncryptedPayloadBytes = MbusHelper.EncryptData(
					payloadOrEncryptedPayloadBytes, keyBytes,
					linkHeader, transportHeader, out nbrOfEncryptedBlocks );

				// Save the number of encrypted blocks in the transport header,
				// and specify AES-128 encryption mode in transport header
				transportHeader.NbrOfEncryptedBlocks = Convert.ToByte( nbrOfEncryptedBlocks );
				transportHeader.Mode = 5;
			}

			// Calculate length of wMbus packet below application layer
			UInt32 length = 0;
			length += linkHeader.HeaderSize; // 10
			length += transportHeader.HeaderSize;

			if( payloadOrEncryptedPayloadBytes != null )
			{
				length += Convert.ToUInt32( payloadOrEncryptedPayloadBytes.Length );
			}

			// The length byte does not count itself. With a short header, 4 prefix bytes and 10
			// payload bytes: 10 + 5 + 14 − 1 = 28.
			length--;
			linkHeader.PacketLength = length;

			var wmbusPacket = new WmbusPacket
			{
				LinkHeader = linkHeader,
				TransportHeader = transportHeader,
				PayloadBytes = payloadOrEncryptedPayloadBytes
			};

			// ToBytes reads the headers, so they must be complete before this point.
			wmbusPacket.PacketBytes = wmbusPacket.ToBytes();
			return wmbusPacket;
		}

		public WmbusPacket ProcessPacket( byte[] packetBytes, uint offset = 0 )
		{
			// Length validation
			if( packetBytes == null || ( packetBytes.Length - offset ) < 10 )
			{
				Logger.Warn( "Decoded packet is invalid (too short)" );
				return null;
			}

			uint lengthByte = Convert.ToUInt32( packetBytes[offset] );
			uint remainingBytes = Convert.ToUInt32( packetBytes.Length - ( offset + 1 ) );
			// The length byte counts the bytes after itself, so a value of 28 needs at least 28
			// more bytes.
			if( lengthByte > remainingBytes )
			{
				Logger.Warn( $"Decoded packet with length {lengthByte} exceeds remaining/expected packet bytes {remainingBytes}" );
				return null;
			}

			// Link header check
			var linkHeader = MbusHelper.DecodeLinkHeader( packetBytes, offset );

			// Long-transport header checks
			// 					SND-NKE: C = 0x40, A = whatever										-> No data in reply		
			// 					RSP_UD: C = 0x08 or 0x18, A = MBUS_MBUSADDR_BYTE_UNCONFIGURED			-> M-Bus data in reply
			// 					SND_UD: C = 0x53 or 0x73, A = MBUS_MBUSADDR_BYTE_UNCONFIGURED			-> M-Bus Data in master control frame
			var transportHeader = MbusHelper.DecodeTransportHeader( packetBytes, offset + linkHeader.HeaderSize );

			// Keeps the slices below from going negative or past the buffer. PacketLength 28 means
			// 29 bytes, and with 10 + 5 header bytes that leaves 14 for the payload. Without a
			// transport header the packet goes on with a null payload.
			if( transportHeader != null )
			{
				long headersLength = ( long )linkHeader.HeaderSize + transportHeader.HeaderSize;
				long declaredLength = ( long )linkHeader.PacketLength + 1;
				if( declaredLength < headersLength || declaredLength > ( packetBytes.Length - ( long )offset ) )
				{
					Logger.Warn( $"Decoded packet length {linkHeader.PacketLength} does not match header sizes or available packet bytes" );
					return null;
				}
			}

			// Delete previous packets from list if applicable
			CachedReceivedPacketList receivedPackets = null;
			// Headers with the same manufacturer and identification share one list, whatever their
			// C-field or version.
			if( CachedReceivedPackets.ContainsKey( linkHeader ) )
			{
				receivedPackets = CachedReceivedPackets[linkHeader];
			}
			else
			{
				receivedPackets = new CachedReceivedPacketList();
			}

			// Flushing first means the same access number is accepted again once 10 seconds have
			// passed.
			receivedPackets.FlushOldPackets();
			// A repeat returns null without raising the event, so null means either invalid or
			// already seen.
			if( receivedPackets.HasReceivedPacket( transportHeader ) )
			{
				return null;
			}

			receivedPackets.AddReceivedPacket( transportHeader );
			// This stores a list created above; for an existing key it writes back the same
			// instance.
			CachedReceivedPackets[linkHeader] = receivedPackets;

			// Normal (non-long) link header only
			byte[] payloadBytes = null;
			if( transportHeader != null )
			{
				// Copies everything after the headers; payloadBytes then trims to the declared
				// length, dropping anything beyond it.
				var bytesBelowAppLayer = new byte[packetBytes.Length - ( offset + linkHeader.HeaderSize + transportHeader.HeaderSize )];
				Array.Copy( packetBytes, offset + linkHeader.HeaderSize + transportHeader.HeaderSize,
					bytesBelowAppLayer, 0, bytesBelowAppLayer.Length );

				payloadBytes = new byte[linkHeader.PacketLength + 1 - linkHeader.HeaderSize - transportHeader.HeaderSize];
				Array.Copy( bytesBelowAppLayer, 0, payloadBytes, 0, payloadBytes.Length );
			}

			// PacketBytes is rebased to start at the length byte and still holds any bytes past
			// the declared length.
			if( offset > 0 )
			{
				var newBytes = new byte[packetBytes.Length - offset];
				Array.Copy( packetBytes, offset, newBytes, 0, newBytes.Length );

				packetBytes = newBytes;
			}

			var wmBusPacket = new WmbusPacket
			{
				LinkHeader = linkHeader,
				TransportHeader = transportHeader,
				PayloadBytes = payloadBytes,
				PacketBytes = packetBytes
			};

			// Handlers run synchronously on the caller's thread. An exception is logged and the
			// packet is still returned, but later handlers in the invocation list are skipped.
			try
			{
				OnReceivedPacketEvent?.Invoke( this, new WmbusPacketizerReceivedPacketEventArgs()
				{
					Packet = wmBusPacket
				} );
			}
			catch( Exception ex )
			{
				Logger.Warn( "Opps -- failed publishing event!", ex );
			}

			return wmBusPacket;
		}
	}
}
