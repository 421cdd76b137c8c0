/*
 * Wraps the raw DIB bytes: the DIF followed by any DIFE bytes. Every property derives from these
 * bytes on read, so nothing is cached. The data coding in the DIF's low nibble fixes the field
 * length and tells records which decoder applies. The DIFE bytes widen the storage number and the
 * subunit.
 */
using System;
using Velsavo.Helpers;
using log4net;

namespace Velsavo.Mbus.Models.Datarecords
{
	public class Dib
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(Dib));

		#region Enumerations

		/// <summary>
		/// Values match the DIF low nibble; 8 is not defined, so a cast from that nibble yields an
		/// unnamed value.
		/// </summary>
		public enum DataCodingType : byte
		{
			NoData = 0,
			Integer8bit = 1,
			Integer16bit = 2,
			Integer24bit = 3,
			Integer32bit = 4,
			Real32bit = 5,
			Integer48bit = 6,
			Integer64bit = 7,
			Bcd2digit = 9,
			Bcd4digit = 10,
			Bcd6digit = 11,
			Bcd8digit = 12,
			VariableLength = 13,
			Bcd12digit = 14,
			Special = 15
		}

		public enum FunctionFieldType : byte
		{

			InstantaneousValue = 0,   // e.g. hour counter
			MaximumValue = 1,         // e.g. water flow
			MinimumValue = 2,         // e.g. inside temperature
			ValueDuringErrorState = 3 // e.g. number of interruptions
		}
		#endregion Enumerations

		internal byte[] Bytes { get; private set; }

		public Dib(byte[] bytes)
		{
			Bytes = bytes;
		}

		public override String ToString()
		{
			return ByteHelper.BytesToHexString(Bytes);
		}


		internal byte Dif
		{
			get
			{
				// A null or empty DIB reads as DIF 0, whose coding is NoData.
				if (Bytes != null && Bytes.Length > 0)
				{
					return Bytes[0];
				}

				return 0;
			}
		}

		internal DataCodingType DataCoding
		{
			// Low nibble of the DIF. DIF 0x14 gives 4, Integer32bit.
			get { return (DataCodingType)Convert.ToByte(Dif & 0x0F); }
		}

		/// <summary>
		/// Get byte-length of datafield - based on 'Data Coding' specified in, or retrieved from, DIF
		/// </summary>
		/// <param name="dataBytes">MBUS subelement record-data (e.g. after VIF)</param>
		internal int GetDataFieldLength(Byte[] dataBytes = null, int offset = 0)
		{
			switch (DataCoding)
			{
				case DataCodingType.NoData:
					return 0;

				case DataCodingType.Integer8bit:
					return 1;

				case DataCodingType.Integer16bit:
					return 2;

				case DataCodingType.Integer24bit:
					return 3;

				case DataCodingType.Integer32bit:
					return 4;

				case DataCodingType.Real32bit:
					return 4;

				case DataCodingType.Integer48bit:
					return 6;

				case DataCodingType.Integer64bit:
					return 8;

				case DataCodingType.Bcd2digit:
					return 1;

				case DataCodingType.Bcd4digit:
					return 2;

				case DataCodingType.Bcd6digit:
					return 3;

				case DataCodingType.Bcd8digit:
					return 4;

				case DataCodingType.Bcd12digit:
					return 6;

				case DataCodingType.VariableLength:
					// For variable length the size is read from the LVAR byte at offset in
					// dataBytes, and the result includes that byte.
					if (dataBytes.Length > offset)
					{
						byte lvar = dataBytes[offset];
						// Text LVAR 0x0A gives 1 + 10 = 11 bytes.
						if (lvar <= 0xBF)
						{
							return 1 + lvar;
						}

						if (lvar <= 0xC9) //C0-C9
						{
							return 1 + (lvar - 0xC0);
						}

						if (lvar <= 0xD9) //D0-D9	
						{
							return 1 + (lvar - 0xD0);
						}

						if (lvar <= 0xEF) //E0-EF
						{
							return 1 + (lvar - 0xE0);
						}

						// F0 gives 1 + 4*4 = 17 and F4 gives 1 + 8*4 = 33.
						if (lvar <= 0xF4) // F0-F4
						{
							return 1 + ((lvar - 0xEC) * 4);
						}

						if (lvar == 0xF5) // F5 
						{
							return 1 + 48;
						}

						if (lvar == 0xF6) // F6 
						{
							return 1 + 64;
						}
						throw new Exception("Failed determining variable field length based on LVAR (" + lvar.ToString("X2") + "h)");
					}
					throw new Exception("Failed determining variable field length (missing data)");
				default:
					// Includes Special and the undefined nibble 8.
					throw new Exception("Unknown datafield coding/length (" + DataCoding + ")");
			}
		}

		internal FunctionFieldType FunctionField
		{
			// Bits 4 and 5 of the DIF. DIF 0x14 gives 1, MaximumValue.
			get { return (FunctionFieldType)Convert.ToByte((Dif & 0x30) >> 4); }
		}

		internal int StorageNumber
		{
			get
			{
				// Bit 6 of the DIF is the lowest storage bit.
				int storageNumber = (Dif & 0x40) >> 6;

				for(int i = 1; i < Bytes.Length; i++)
				{
					// Shift precedence makes each DIFE's low nibble move 4*(i-1)+1 bits. DIF 0x40
					// with DIFE 0x03 gives 1 | (3<<1) = 7.
					int storageNumbeExtension = (Bytes[i] & 0x0F) << 4 * (i - 1) + 1;
					storageNumber |= storageNumbeExtension;
				}

				return storageNumber;
			}
		}

		internal int Subunit
		{
			get
			{
				int subunit = 0;

				if (Bytes.Length > 1)
				{
					for (int i = 1; i < Bytes.Length; i++)
					{
						// Bit 6 of each DIFE adds one subunit bit, starting at bit 0. DIFEs 0x40
						// and 0x40 give subunit 3.
						int subunitExtenaion = ((Bytes[i] & 0x40) >> 6) << (i - 1);
						subunit |= subunitExtenaion;
					}
				}

				return subunit;
			}
		}

	}
}
