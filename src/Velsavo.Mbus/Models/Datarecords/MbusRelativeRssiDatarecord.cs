/*
 * Stores the single decoded byte as a relative RSSI and maps 255 to zero.
 */
using System;

namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusRelativeRssiDatarecord : AbstractMbus8BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer8bit;
        public static byte[] VIB_BYTES = new byte[] { 0xFD, 0xF1, 0x94, 0x74 };
        public byte Rssi { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            int processed = base.ProcessData(dataBytes, offset);
            // 255 is the only value replaced: it becomes 0, while bytes such as 254 or 0 are kept
            // as they are.
            if (this.Byte != 255)
            {
                this.Rssi = this.Byte;
            }
            else
            {
                this.Rssi = 0;
            }
            return processed;
        }

        public override string ToString()
        {
            return this.Rssi.ToString();
        }
    }
}
