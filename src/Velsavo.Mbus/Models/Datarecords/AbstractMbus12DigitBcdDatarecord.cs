/*
 * Decodes a 12-digit BCD data field. It checks the DIF coding, turns six bytes into a digit string
 * with the last byte first, and parses that string into an unsigned number.
 */
using System;
using Velsavo.Helpers;

namespace Velsavo.Mbus.Models.Datarecords
{
	public abstract class AbstractMbus12DigitBcdDatarecord : AbstractMbusBaseDatarecord
	{
		protected string BcdString { get; private set; }

		public ulong Value { get; private set; }

		internal override int ProcessData(byte[] dataBytes, int offset)
		{
			VerifyDataCoding(Dib.DataCodingType.Bcd12digit);

			BcdString = ConvertBcdBytesToString(dataBytes, offset, 6);
			ulong value;
			// If the text holds a non-digit nibble, TryParse fails and sets value to 0. BcdString
			// still keeps the raw text.
			UInt64.TryParse(BcdString, out value);
			Value = value;

			return 6;
		}

		public override String ToString()
		{
			return Value.ToString();
		}
	}
}
