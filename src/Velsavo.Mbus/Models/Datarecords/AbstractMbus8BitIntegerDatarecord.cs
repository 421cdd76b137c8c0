/*
 * Base for one-byte integer records. ProcessData checks the DIF coding, stores the byte at offset
 * in both Byte and Value, and reports one byte consumed.
 */
using System;

namespace Velsavo.Mbus.Models.Datarecords
{
    public abstract class AbstractMbus8BitIntegerDatarecord : AbstractMbusBaseDatarecord
    {
        protected byte Byte { get; private set; }

        public byte Value { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            VerifyDataCoding(Dib.DataCodingType.Integer8bit);

            Byte = dataBytes[offset];
            Value = Byte;

            return 1;
        }

        public override String ToString()
        {
            // Two hex digits, so 10 prints as 0A.
            return Value.ToString("X2");
        }
    }
}
