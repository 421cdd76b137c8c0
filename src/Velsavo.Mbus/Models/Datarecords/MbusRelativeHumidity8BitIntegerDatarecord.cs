/*
 * Reads one byte as signed relative humidity, with no scaling.
 */
using System;

namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusRelativeHumidity8BitIntegerDatarecord : AbstractMbus8BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer8bit;
        public static byte[] VIB_BYTES = new byte[] { 0xFB, 0x1B };
        public double RelativeHumidity { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            int processed = base.ProcessData(dataBytes, offset);
            // Convert.ToSByte checks the range: bytes 0 to 127 pass through (0x37 gives 55.0), and
            // any byte above 127 throws OverflowException rather than turning negative.
            this.RelativeHumidity = Convert.ToDouble(Convert.ToSByte(this.Byte));
            return processed;
        }

        public override string ToString()
        {
            return this.RelativeHumidity.ToString();
        }
    }
}
