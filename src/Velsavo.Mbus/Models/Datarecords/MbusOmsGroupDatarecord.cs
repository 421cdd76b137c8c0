/*
 * Groups three record types that each pair an integer coding with a five-byte VIB. The outer class
 * holds no state, and none of the nested types adds decoding to its base.
 */
namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusOmsGroupDatarecord
    {
        /// <summary>
        /// This is the only one of the three with 32-bit coding; the two counters below use 16-bit.
        /// </summary>
        public class DeviceStatusSmokeAlarm : AbstractMbus32BitIntegerDatarecord
        {
            public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer32bit;
            public static byte[] VIB_BYTES = new byte[] { 0x7C, 0x03, 0x33, 0x53, 0x44 };
        }

        public class NbrOfFunctionTests : AbstractMbus16BitIntegerDatarecord
        {
            public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer16bit;
            public static byte[] VIB_BYTES = new byte[] { 0x7C, 0x03, 0x54, 0x46, 0x23 };
        }

        public class NbrOfAlarms : AbstractMbus16BitIntegerDatarecord
        {
            public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer16bit;
            public static byte[] VIB_BYTES = new byte[] { 0x7C, 0x03, 0x4C, 0x41, 0x23 };
        }
    }
}
