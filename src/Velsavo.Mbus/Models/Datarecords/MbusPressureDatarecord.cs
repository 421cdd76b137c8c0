/*
 * Reads a two-byte unsigned pressure value and prints it unscaled.
 */
using Velsavo.Helpers;
using System;

namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusPressureDatarecord : AbstractMbus16BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer16bit;
        /// <summary>
        /// The VIB is MbusVifType.PRESSURE, 0x68, narrowed to one byte, so it follows any change to
        /// that enum member.
        /// </summary>
        public static byte[] VIB_BYTES = new byte[] { (byte)MbusVifType.PRESSURE };
        public ushort Pressure { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            int processed = base.ProcessData(dataBytes, offset);
            // Throws unless exactly two bytes were decoded.
            if (this.Bytes == null || this.Bytes.Length != 2) { throw new Exception("Cannot convert MBUS-datarecord into pressure; missing data"); }
            this.Pressure = ByteHelper.BytesToUnsignedShort(this.Bytes, 0, true);
            return processed;
        }

        public override string ToString()
        {
            return this.Pressure.ToString();
        }
    }
}
