/*
 * Turns a 4-byte integer record into a hex serial string with the bytes in reversed order.
 */
using Velsavo.Helpers;

namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusSerial32BitIntegerDatarecord : AbstractMbus32BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer32bit;
        /// <summary>
        /// Shares this VIB with the fabrication number and 64-bit serial records; the 32-bit coding
        /// selects this type.
        /// </summary>
        public static byte[] VIB_BYTES = new byte[] { 0x78 };
        public string Serial { get; private set; }
        
        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            int processed = base.ProcessData(dataBytes, offset);
            // Throws unless exactly four bytes were decoded.
            if (this.Bytes == null || this.Bytes.Length != 4) { throw new System.Exception("Cannot convert MBUS-datarecord into serial"); }
            // The reversal happens before formatting, so bytes received as 78 56 34 12 give the
            // text 12345678.
            System.Array.Reverse(this.Bytes);
            this.Serial = ByteHelper.BytesToHexString(this.Bytes, 0, "", "");
            return processed;
        }

        public override string ToString()
        {
            return this.Serial;
        }
    }
}
