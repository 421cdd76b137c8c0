using System;

namespace Velsavo.Mbus.Models
{
	/// <summary>
	/// HeaderSize is the number of bytes a header occupies in the packet; WmbusPacketizer adds the
	/// sizes to find where the next layer and the payload start.
	/// </summary>
	public class MbusGenericHeader
	{
		public virtual UInt32 HeaderSize { get; set; }
	}

	/// <summary>
	/// Link layer PDU class
	/// </summary>
	public class MbusLinkHeader : MbusGenericHeader, IComparable<MbusLinkHeader>
	{
		/// <summary>
		/// 10 = length 1 + C-field 1 + manufacturer 2 + identification 4 + version 1 + device type
		/// 1.
		/// </summary>
		public override uint HeaderSize { get; set; } = 10;

		/// <summary>
		/// EN13575-3:2014 -> packet length is the number of bytes after (and including) the C-field.
		/// Length is byte-count individual 6-bit encoding count before byte-transformation
		/// </summary>
		public UInt32 PacketLength { get; set; }

		public Byte ControlField { get; set; }

		public string ManufacturerCode { get; set; }
		public string IdentificationNumber { get; set; }
		public Byte Version { get; set; }
		public MbusDeviceType DeviceType { get; set; }

		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.Append( "Link header; Length: " + PacketLength );
			sb.Append( ", C-Field: " + ControlField.ToString( "X2" ) );
			sb.Append( ", ManufacturerCode: " + ManufacturerCode );
			sb.Append( ", IdentificationNumber: " + IdentificationNumber );
			sb.Append( ", Version: " + Version );
			sb.Append( ", Device-type: " + DeviceType );
			return sb.ToString();
		}

		/// <summary>
		/// Orders by manufacturer code, then identification number, using culture-sensitive
		/// String.Compare. C-field, version and device type are ignored, so a SortedDictionary
		/// keyed on this treats such headers as one key. A null other throws.
		/// </summary>
		public int CompareTo( MbusLinkHeader other )
		{
			if( String.Compare( ManufacturerCode, other.ManufacturerCode ) != 0 )
			{
				return String.Compare( ManufacturerCode, other.ManufacturerCode );
			}

			if( String.Compare( IdentificationNumber, other.IdentificationNumber ) != 0 )
			{
				return String.Compare( IdentificationNumber, other.IdentificationNumber );
			}

			return 0;
		}
	}
}
