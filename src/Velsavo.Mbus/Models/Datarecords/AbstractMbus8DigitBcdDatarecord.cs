/*
 * Base for 8-digit BCD records. ProcessData checks the DIF coding and keeps four bytes as digit
 * text with the last byte first. It never converts the text to a number, so ToString returns the
 * text unchanged.
 */
using System;
namespace Velsavo.Mbus.Models.Datarecords
{
    public abstract class AbstractMbus8DigitBcdDatarecord : AbstractMbusBaseDatarecord
    {
        protected String BcdString { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            VerifyDataCoding(Dib.DataCodingType.Bcd8digit);

            BcdString = ConvertBcdBytesToString(dataBytes, offset, 4);

            return 4;
        }

        public override String ToString()
        {
            return BcdString;
        }
    }
}
