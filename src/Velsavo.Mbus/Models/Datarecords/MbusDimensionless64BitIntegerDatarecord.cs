/*
 * Pairs 64-bit integer coding with the FD 3A VIB that the other dimensionless records share;
 * decoding stays in the base.
 */
namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusDimensionless64BitIntegerDatarecord : AbstractMbus64BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer64bit;
        public static byte[] VIB_BYTES = new byte[] { 0xFD, 0x3A };
    }
}
