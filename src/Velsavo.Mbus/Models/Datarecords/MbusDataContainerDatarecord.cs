/*
 * Declares the DIB coding and VIB bytes of a variable-length container record, which decodes
 * through its LVAR base.
 */
namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusDataContainerDatarecord : AbstractMbusVariableLengthDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Dib.DataCodingType.VariableLength;

        public static byte[] VIB_BYTES = { (byte)MbusVifType.EXT_FD, (byte)VifExtendedFdTypeEnum.DATA_CONTAINER_VIBF };
    }
}
