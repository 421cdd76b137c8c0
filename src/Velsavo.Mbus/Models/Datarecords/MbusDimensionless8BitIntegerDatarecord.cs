/*
 * Pairs 8-bit integer coding with the FD 3A VIB shared by the dimensionless records; decoding
 * stays in the base.
 */
namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusDimensionless8BitIntegerDatarecord : AbstractMbus8BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer8bit;
        public static byte[] VIB_BYTES = new byte[] { 0xFD, 0x3A };
    }
}
