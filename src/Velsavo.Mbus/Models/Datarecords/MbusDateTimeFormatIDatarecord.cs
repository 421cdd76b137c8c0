/*
 * Decodes a six-byte time point with seconds into a DateTime. The base copies the bytes, and this
 * override unpacks seconds, minutes, hours, day, month and year from the first five. A zero month
 * or day gives DateTime.MinValue.
 */
using System;
using Velsavo.Helpers;
using Velsavo.Mbus.Models;
using Velsavo.Mbus.Resources;

namespace Velsavo.Mbus.Models.Datarecords
{
	public class MbusDateTimeFormatIDatarecord : AbstractMbus48BitIntegerDatarecord
	{
		public static Dib.DataCodingType DIB_DATA_CODING = Dib.DataCodingType.Integer48bit;

		public static Byte[] VIB_BYTES = { (byte)MbusVifType.TIME_POINT };

		public DateTime DateTime { get; private set; }

		internal override int ProcessData(byte[] dataBytes, int offset)
		{
			var len = base.ProcessData(dataBytes, offset);

			if (Value == null || Value.Length != 6)
			{
				throw new Exception("Cannot convert MBUS-datarecord into date-time; missing data");
			}
				
			int seconds = (Value[0] & 0x3F);
			int minutes = (Value[1] & 0x3F);
			int hours = (Value[2] & 0x1F);
			int days = (Value[3] & 0x1F);
			int month = (Value[4] & 0x0F);
			// The year is split as in the four-byte format: the top three bits of day byte 3 are
			// the low year bits, and the high nibble of month byte 4 shifted right by one gives
			// the higher bits.
			int year = 2000 + ((Value[3] & 0xE0) >> 5 | (Value[4] & 0xF0) >> 1);

			if (month == 0 || days == 0)
			{
				DateTime = DateTime.MinValue;
				return len;
			}

			// Fields out of range for DateTime, such as hour 24 or seconds 60-63, make the
			// constructor throw.
			DateTime = new DateTime(year, month, days, hours, minutes, seconds);

			return len;
		}

		public override String ToString()
		{
			return DateTime.ToString();
		}

	}
}
