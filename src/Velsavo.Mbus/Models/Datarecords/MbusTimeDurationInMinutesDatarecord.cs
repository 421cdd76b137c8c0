/*
 * Binds 16-bit integer coding to the FF 05 VIB, with decoding left to its base.
 */
namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusTimeDurationInMinutesDatarecord : AbstractMbus16BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer16bit;
        public static byte[] VIB_BYTES = new byte[] { 0xFF, 0x05 };
    }
}
