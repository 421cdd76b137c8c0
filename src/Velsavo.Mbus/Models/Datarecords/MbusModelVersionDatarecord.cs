/*
 * Keeps the single decoded byte as a model version and prints it as two hex digits.
 */
namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusModelVersionDatarecord : AbstractMbus8BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer8bit;
        public static byte[] VIB_BYTES = new byte[] { 0xFD, 0x0C };
        public byte ModelVersion { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            int processed = base.ProcessData(dataBytes, offset);
            // Read from Byte only after the base call has filled it.
            this.ModelVersion = this.Byte;
            return processed;
        }

        public override string ToString()
        {
            // Values below 0x10 keep a leading zero, so 10 prints as 0A.
            return this.ModelVersion.ToString("X2");
        }
    }
}
