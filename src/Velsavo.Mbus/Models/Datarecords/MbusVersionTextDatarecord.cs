/*
 * A variable-length version record under the same VIB as the 16-bit version record; only base
 * decoding applies.
 */
namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusVersionTextDatarecord : AbstractMbusVariableLengthDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.VariableLength;
        public static byte[] VIB_BYTES = new byte[] { 0xFD, 0x0F };
    }
}
