/*
 * Binds 12-digit BCD coding to the FD 3A VIB, adding no decoding beyond its base.
 */
namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusDimensionless12DigitBcdDatarecord : AbstractMbus12DigitBcdDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Bcd12digit;
        public static byte[] VIB_BYTES = new byte[] { 0xFD, 0x3A };
    }
}
