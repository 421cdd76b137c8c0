/*
 * Copies the single byte decoded by the 8-bit base into Hours and prints it as a decimal number.
 */
namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusDurationDatarecord : AbstractMbus8BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer8bit;
        public static byte[] VIB_BYTES = new byte[] { 0x76 };
        public byte Hours { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            // The base call must come first, because Hours is taken from the Byte it fills.
            int processed = base.ProcessData(dataBytes, offset);
            this.Hours = this.Byte;
            return processed;
        }

        public override string ToString()
        {
            return this.Hours.ToString();
        }
    }
}
