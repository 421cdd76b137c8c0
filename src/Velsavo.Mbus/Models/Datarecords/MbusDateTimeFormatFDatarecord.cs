/*
 * Decodes a four-byte time point into a DateTime, with minute resolution. The base first copies
 * the bytes into Bytes, and this override unpacks their bit fields. A set invalid bit, or a zero
 * month or day, yields DateTime.MinValue instead of throwing.
 */
using System;
using Velsavo.Helpers;
using Velsavo.Mbus.Models;
using Velsavo.Mbus.Resources;

namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusDateTimeFormatFDatarecord : AbstractMbus32BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Dib.DataCodingType.Integer32bit;

        public static Byte[] VIB_BYTES = { (byte)MbusVifType.TIME_POINT };

        public DateTime DateTime { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            var len = base.ProcessData(dataBytes, offset);

            // This layout has no seconds field, so seconds are always 0.
            int seconds = 0;
            int minutes = (Bytes[0] & 0x3F);
            int hours = (Bytes[1] & 0x1F);
            int days = (Bytes[2] & 0x1F);
            int month = (Bytes[3] & 0x0F);
            // Year bits are split: the top three bits of byte 2 form bits 0-2, and the high nibble
            // of byte 3 forms bits 3-6. Byte 2 0x8F and byte 3 0x13 give day 15, month 3 and year
            // 2000 + (4|8) = 2012.
            int year = 2000 + ((Bytes[2] & 0xE0) >> 5 | (Bytes[3] & 0xF0) >> 1);

            // Bit 7 of the first byte flags the time as invalid.
            if ((Bytes[0] & 0x80) != 0 || month == 0 || days == 0)
            {
                DateTime = DateTime.MinValue;
                return len;
            }

            // The DateTime constructor still throws for fields it rejects, such as hour 24-31,
            // minute 60-63 or day 31 in a 30-day month.
            DateTime = new DateTime(year, month, days, hours, minutes, seconds);

            return len;
        }

        public override String ToString()
        {
            return DateTime.ToString();
    }
}
}
