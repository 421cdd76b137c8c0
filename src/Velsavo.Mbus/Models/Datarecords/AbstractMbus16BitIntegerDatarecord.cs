/*
 * Base for records whose data field is a two-byte integer. ProcessData checks the DIF coding,
 * copies the two bytes at offset into Bytes so subclasses can reread them, and converts them into
 * Value. It returns 2 so the caller can step past the field.
 */
using System;
using Velsavo.Helpers;

namespace Velsavo.Mbus.Models.Datarecords
{
    public abstract class AbstractMbus16BitIntegerDatarecord : AbstractMbusBaseDatarecord
    {
        protected byte[] Bytes { get; private set; }

        public UInt16 Value { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            VerifyDataCoding(Dib.DataCodingType.Integer16bit);

            Bytes = new byte[2];
            Array.Copy(dataBytes, offset, Bytes, 0, 2);

            Value = ByteHelper.BytesToUnsignedShort(Bytes, 0);

            return 2;
        }

        public override String ToString()
        {
            return Value.ToString();
        }

    }
}
