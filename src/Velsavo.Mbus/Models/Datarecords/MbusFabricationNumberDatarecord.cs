/*
 * Keeps the 8-digit BCD text from the base as a fabrication number and treats all zeros as absent.
 */
using System;

namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusFabricationNumberDatarecord : AbstractMbus8DigitBcdDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.Bcd8digit;
        /// <summary>
        /// Both serial records use this same VIB; only the 8-digit BCD coding selects this type.
        /// </summary>
        public static byte[] VIB_BYTES = new byte[] { 0x78 };
        public string FabricationNumber { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            int processed = base.ProcessData(dataBytes, offset);
            // A BCD string of eight zeros yields null, so ToString then returns null as well; any
            // other string, such as 12345678, is kept unchanged.
            if (!this.BcdString.Equals("00000000"))
            {
                this.FabricationNumber = this.BcdString;
            }
            else
            {
                this.FabricationNumber = null;
            }
            return processed;
        }

        public override string ToString()
        {
            return this.FabricationNumber;
        }
    }
}
