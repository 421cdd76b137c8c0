/*
 * Stores the single decoded byte as an error code and prints it as two hex digits.
 */
namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusErrorMessage8BitIntegerDatarecord : AbstractMbus8BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer8bit;
        public static byte[] VIB_BYTES = new byte[] { 0xFD, 0x97, 0x1D };
        public byte ErrorMessage { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            int processed = base.ProcessData(dataBytes, offset);
            // Taken from Byte after the base call has filled it.
            this.ErrorMessage = this.Byte;
            return processed;
        }

        public override string ToString()
        {
            // X2 keeps the leading zero, so 0x07 prints as 07.
            return this.ErrorMessage.ToString("X2");
        }
    }
}
