/*
 * Pairs 32-bit integer coding with the FD 3A VIB that the other dimensionless records share;
 * decoding stays in the base.
 */
namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusDimensionless32BitIntegerDatarecord : AbstractMbus32BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer32bit;
        public static byte[] VIB_BYTES = new byte[] { 0xFD, 0x3A };
    }
}
