/*
 * Turns a signed 16-bit reading into a temperature by scaling it by 0.01.
 */
using Velsavo.Helpers;
using System;

namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusExternalTemperatureDatarecord : AbstractMbus16BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer16bit;
        public static byte[] VIB_BYTES = new byte[] { 0x65 };
        public double Temperature { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            int processed = base.ProcessData(dataBytes, offset);
            // Requires exactly two bytes from the base, otherwise it throws.
            if (this.Bytes == null || this.Bytes.Length != 2) { throw new Exception("Cannot convert MBUS-datarecord into external temperature; missing data"); }
            // The signed read allows values below zero: a decoded -250 gives -2.5 and 2150 gives
            // 21.5, within double rounding.
            this.Temperature = ByteHelper.BytesToSignedShort(this.Bytes, 0, true) * 0.01;
            return processed;
        }

        public override string ToString()
        {
            return this.Temperature.ToString();
        }
    }
}
