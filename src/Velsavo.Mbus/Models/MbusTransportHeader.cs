/*
 * Models the short transport header and packs its flags and small fields into one 16-bit
 * configuration word. Configuration is computed from the properties on read and split back into
 * them on write, so the properties hold the only state. CompareTo orders by AccessNumber alone,
 * which WmbusPacketizer uses to drop repeats seen under the same link header.
 */
using System;

namespace Velsavo.Mbus.Models
{
	/// <see cref="https://docs.rs/wmbus/latest/wmbus/transport_layer/trait.WMBusTransportLayer.html"/>
	/// <see cref="https://manuals.plus/m/93f6ab5fea2c5c6f743a722b04d5e3d936f3f636245c8299d5f2407eb9dc98f5_optimized.pdf"/>
	/// <remarks>
	/// Defaults to header size of 5 (Short transport header), long transport-headers use 13.
	/// </remarks>
	/// <seealso cref="MbusLongTransportHeader"/>
	public class MbusTransportHeader : MbusGenericHeader, IComparable<MbusTransportHeader>
	{
		/// <summary>
		/// Virtual so the long header can report 13 instead.
		/// </summary>
		public override uint HeaderSize { get; set; } = 4 + 1;

		/// <summary>
		/// Application data protocol version (might be overridden by any other network layer)
		/// </summary>
		public virtual byte NWK { get; set; }

		public byte AccessNumber { get; set; }
		public Models.MbusTransportStatus Status { get; set; }

		public bool Accessability { get; set; }
		public bool Synchronised { get; set; }
		public byte Mode { get; set; }
		public byte NbrOfEncryptedBlocks { get; set; }
		public byte ContentOfMessage { get; set; }

		public bool RepeaterAccess { get; set; }
		public bool HopCounter { get; set; }

		/// <summary>
		/// Layout: bit 14 Accessability, bit 13 Synchronised, bits 11-8 Mode, bits 7-4
		/// NbrOfEncryptedBlocks, bits 3-2 ContentOfMessage, bit 1 RepeaterAccess, bit 0 HopCounter.
		/// Values too wide for their slot lose their high bits. Example: Mode 5, two blocks and
		/// Accessability give 0x4000 | 0x500 | 0x20 = 0x4520.
		/// </summary>
		public UInt16 Configuration
		{
			get
			{
				UInt16 configuration = 0;

				if( Accessability )
				{
					configuration |= 0x1 << 14;
				}

				if( Synchronised )
				{
					configuration |= 0x1 << 13;
				}

				configuration |= ( UInt16 )( ( Mode << 8 ) & 0xf00 );
				configuration |= ( UInt16 )( ( NbrOfEncryptedBlocks << 4 ) & 0xf0 );
				configuration |= ( UInt16 )( ( ContentOfMessage << 2 ) & 0xc );

				if( RepeaterAccess )
				{
					configuration |= 0x1 << 1;
				}

				if( HopCounter )
				{
					configuration |= 0x1;
				}

				return configuration;
			}

			set
			{
				// Bits 15 and 12 of the incoming word are ignored, so a read after a write returns
				// them cleared.
				Accessability = Convert.ToBoolean( ( value & 0x4000 ) >> 14 );
				Synchronised = Convert.ToBoolean( ( value & 0x2000 ) >> 13 );

				Mode = Convert.ToByte( ( value & 0xf00 ) >> 8 );
				NbrOfEncryptedBlocks = Convert.ToByte( ( value & 0xf0 ) >> 4 );
				ContentOfMessage = Convert.ToByte( ( value & 0xc ) >> 2 );
				RepeaterAccess = Convert.ToBoolean( ( value & 0x2 ) >> 1 );
				HopCounter = Convert.ToBoolean( ( value & 0x1 ) );
			}
		}

		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.Append( "Transport header; " );
			sb.Append( "NWK: " + NWK );
			sb.Append( ", AccessNumber: " + AccessNumber );
			sb.Append( ", Status: " + Status );
			sb.Append( ", Accessability: " + Accessability );
			sb.Append( ", Synchronised: " + Synchronised );
			sb.Append( ", Mode: " + Mode );
			sb.Append( ", NbrOfEncryptedBlocks: " + NbrOfEncryptedBlocks );
			sb.Append( ", ContentOfMessage: " + ContentOfMessage );
			sb.Append( ", RepeaterAccess: " + RepeaterAccess );
			sb.Append( ", Accessability: " + Accessability );
			sb.Append( ", HopCounter: " + HopCounter );
			return sb.ToString();
		}

		/// <summary>
		/// All other fields are ignored, so two headers with the same access number compare as
		/// equal. A null other throws NullReferenceException.
		/// </summary>
		public int CompareTo( MbusTransportHeader other )
		{
			return AccessNumber.CompareTo( other.AccessNumber );
		}
	}
}
