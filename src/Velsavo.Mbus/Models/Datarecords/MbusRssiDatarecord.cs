/*
 * Turns the single decoded byte into a non-positive RSSI value by subtracting 255.
 */
using System;

namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusRssiDatarecord : AbstractMbus8BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer8bit;
        public static byte[] VIB_BYTES = new byte[] { 0xFD, 0x71 };
        public int Rssi { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            int processed = base.ProcessData(dataBytes, offset);
            // Results range from -255 to 0: byte 200 gives -55, byte 255 gives 0 and byte 0 gives
            // -255.
            this.Rssi = Convert.ToInt32(Convert.ToUInt32(this.Byte)) - 255;
            return processed;
        }

        public override string ToString()
        {
            return this.Rssi.ToString();
        }
    }
}
