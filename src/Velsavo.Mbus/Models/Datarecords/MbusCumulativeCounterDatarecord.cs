/*
 * Declares the DIB coding and VIB bytes of a two-byte cumulative counter record and adds no
 * decoding of its own.
 */
namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusCumulativeCounterDatarecord : AbstractMbus16BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Dib.DataCodingType.Integer16bit;

        public static byte[] VIB_BYTES = { (byte)MbusVifType.EXT_FD, (byte)VifExtendedFdTypeEnum.CUMULATIVE };

    }
}
