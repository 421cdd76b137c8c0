/*
 * Base for records whose data field is a four-byte integer. ProcessData checks the DIF coding,
 * copies the bytes at offset into Bytes for subclasses such as the date-time decoder, and converts
 * them into Value. It returns 4 as the consumed length.
 */
using System;
using Velsavo.Helpers;

namespace Velsavo.Mbus.Models.Datarecords
{
    public abstract class AbstractMbus32BitIntegerDatarecord : AbstractMbusBaseDatarecord
    {
        protected byte[] Bytes { get; private set; }

        public UInt32 Value { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            VerifyDataCoding(Dib.DataCodingType.Integer32bit);

            Bytes = new byte[4];
            Array.Copy(dataBytes, offset, Bytes, 0, 4);

            Value = ByteHelper.BytesToUnsignedInt(Bytes, 0);

            return 4;
        }

        public override String ToString()
        {
            return Value.ToString();
        }
    }
}
