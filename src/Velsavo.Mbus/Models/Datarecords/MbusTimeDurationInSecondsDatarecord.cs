/*
 * Binds 32-bit integer coding to the FF 04 VIB, with decoding left to its base.
 */
namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusTimeDurationInSecondsDatarecord : AbstractMbus32BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer32bit;
        public static byte[] VIB_BYTES = new byte[] { 0xFF, 0x04 };
    }
}
