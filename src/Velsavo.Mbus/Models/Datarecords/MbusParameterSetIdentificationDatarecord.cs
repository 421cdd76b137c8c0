/*
 * Stores the single decoded byte as an index and prints it in decimal.
 */
namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusParameterSetIdentificationDatarecord : AbstractMbus8BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer8bit;
        public static byte[] VIB_BYTES = new byte[] { 0xFD, 0x0B };
        public byte Index { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            int processed = base.ProcessData(dataBytes, offset);
            // Reads Byte only after the base call has filled it, so 0xFF becomes 255.
            this.Index = this.Byte;
            return processed;
        }

        public override string ToString()
        {
            return this.Index.ToString();
        }
    }
}
