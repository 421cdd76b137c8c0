/*
 * Pairs 16-bit integer coding with the FD 3A VIB that the other dimensionless records share;
 * decoding stays in the base.
 */
namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusDimensionless16BitIntegerDatarecord : AbstractMbus16BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer16bit;
        public static byte[] VIB_BYTES = new byte[] { 0xFD, 0x3A };
    }
}
