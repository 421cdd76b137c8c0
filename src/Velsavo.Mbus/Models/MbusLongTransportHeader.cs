/*
 * Extends the short transport header with the meter identity fields that the long form carries:
 * identification number, manufacturer code, version and device type. NWK defaults to the fixed
 * long format.
 */
using System;

namespace Velsavo.Mbus.Models
{
	/// <see cref="https://docs.rs/wmbus/latest/wmbus/transport_layer/trait.WMBusTransportLayer.html"/>
	/// <see cref="https://manuals.plus/m/93f6ab5fea2c5c6f743a722b04d5e3d936f3f636245c8299d5f2407eb9dc98f5_optimized.pdf"/>
	/// <remarks>
	/// Long transport layer presumes 0x72 Network-Layer in EN13757-4:2019, section 9.2.3
	/// other network-layers does not use this header.
	/// </remarks>
	/// <seealso cref="MbusTransportHeader"/>
	public class MbusLongTransportHeader : MbusTransportHeader
	{
		/// <summary>
		/// 13 bytes, 8 more than the base class's 5. Callers add this to find where the payload
		/// starts; in a wired packet that is 2 + 13 = 15.
		/// </summary>
		public override uint HeaderSize { get; set; } = 9 + 4;

		/// <summary>
		/// Still settable, and WmbusPacketizer replaces it with SndNK when it generates packets.
		/// </summary>
		public override byte NWK { get; set; } = ( byte )MbusNWK.FixedLongFormat;

		public String IdentificationNumber { get; set; }
		public String ManufacturerCode { get; set; }
		public byte Version { get; set; }
		public MbusDeviceType DeviceType { get; set; }

		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.Append( "Long Transport header; " );
			sb.Append( "NWK: " + NWK );
			sb.Append( ", IdentNo: " + IdentificationNumber );
			sb.Append( ", ManufacturerCode: " + ManufacturerCode );
			sb.Append( ", Version: " + Version );
			sb.Append( ", DeviceType: " + DeviceType );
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
	}
}
