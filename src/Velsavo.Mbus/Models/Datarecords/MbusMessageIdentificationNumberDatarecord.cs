/*
 * Reads a 4-byte integer record as an unsigned message identification number and prints it
 * zero-padded to eight digits.
 */
using Velsavo.Helpers;
using System;

namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusMessageIdentificationNumberDatarecord : AbstractMbus32BitIntegerDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Integer32bit;
        public static byte[] VIB_BYTES = new byte[] { 0xFD, 0x08 };
        public uint IdentificationNumber { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            int processed = base.ProcessData(dataBytes, offset);
            // Throws unless the base left exactly four bytes.
            if (this.Bytes == null || this.Bytes.Length != 4) { throw new Exception("Cannot convert MBUS-datarecord into message identification number; missing data"); }
            this.IdentificationNumber = ByteHelper.BytesToUnsignedInt(this.Bytes, 0, true);
            return processed;
        }

        public override string ToString()
        {
            // D8 pads with zeros to at least eight digits: 1234 prints as 00001234, while larger
            // values print all of their digits.
            return this.IdentificationNumber.ToString("D8");
        }
    }
}
