/*
 * Keeps a six-byte integer field as a raw byte copy, not a number. Subclasses decode the bytes
 * themselves, and ToString shows them as hex.
 */
using System;
using Velsavo.Helpers;

namespace Velsavo.Mbus.Models.Datarecords
{
	public abstract class AbstractMbus48BitIntegerDatarecord : AbstractMbusBaseDatarecord
	{
		protected byte[] Value { get; set; }

		internal override int ProcessData(byte[] dataBytes, int offset)
		{
			VerifyDataCoding(Dib.DataCodingType.Integer48bit);

			Value = new byte[6];
			Array.Copy(dataBytes, offset, Value, 0, 6);

			return 6;
		}

		public override String ToString()
		{
			return ByteHelper.BytesToHexString(Value); 
		}
	}
}
