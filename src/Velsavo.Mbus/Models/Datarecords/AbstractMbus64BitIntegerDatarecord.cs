using System;
using Velsavo.Helpers;

namespace Velsavo.Mbus.Models.Datarecords
{
    /// <summary>
    /// Base for records whose data field is an eight-byte integer. ProcessData checks the DIF
    /// coding, copies the bytes into Bytes, converts them into Value and returns 8 as the consumed
    /// length.
    /// </summary>
    public abstract class AbstractMbus64BitIntegerDatarecord : AbstractMbusBaseDatarecord
    {
        protected byte[] Bytes { get; private set; }

        public UInt64 Value { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            VerifyDataCoding(Dib.DataCodingType.Integer64bit);

            Bytes = new byte[8];
            Array.Copy(dataBytes, offset, Bytes, 0, 8);

            Value = ByteHelper.BytesToUnsignedLong(Bytes, 0);

            return 8;
        }

        public override String ToString()
        {
            // Gives 16 zero-padded hex digits, while the 16- and 32-bit records print decimal
            // text.
            return Value.ToString("X16");
        }
    }
}
