/*
 * Keeps the single decoded byte as a slave address and prints it as two hex digits.
 */
namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusSlaveAddressDatarecord : AbstractMbus8BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer8bit;
        public static byte[] VIB_BYTES = new byte[] { 0x7A };
        public byte SlaveAddress { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            int processed = base.ProcessData(dataBytes, offset);
            // Taken from Byte after the base call has filled it.
            this.SlaveAddress = this.Byte;
            return processed;
        }

        public override string ToString()
        {
            // Address 5 prints as 05 and 250 as FA.
            return this.SlaveAddress.ToString("X2");
        }
    }
}
