/*
 * Common base of every data record type. It holds the record's DIB and VIB, which are assigned
 * before ProcessData runs because the coding check reads Dib. It also supplies the BCD-to-text
 * helper. ProcessData takes the whole buffer plus an offset and returns how many bytes the record
 * used; the base version uses none.
 */
using System;
using Velsavo.Helpers;
using log4net;

namespace Velsavo.Mbus.Models.Datarecords
{
    public abstract class AbstractMbusBaseDatarecord
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(AbstractMbusBaseDatarecord));

        internal Dib Dib { get; set; }
        internal Vib Vib { get; set; }
        
        protected void VerifyDataCoding(Dib.DataCodingType expectedCoding)
        {
            if (Dib.DataCoding != expectedCoding)
            {
                // Subclasses call this first, so a record built for the wrong coding throws before
                // any bytes are read. Both codings appear in hex in the message.
                throw new Exception(string.Format("Unexpected DIF coding {0}, when expecting {1}", Dib.DataCoding.ToString("X"), expectedCoding.ToString("X")));
            }
        }

        protected String ConvertBcdBytesToString(byte[] bcdBytes, int offset, int nbrOfBytes)
        {
            // Throws when the bytes would run past the end, for example offset 8 and count 4 on a
            // 10-byte array.
            if(bcdBytes == null || offset+nbrOfBytes > bcdBytes.Length)
              throw new ArgumentException("No, or not enough, bytes available to extract desired BCD string bytes");

            string bcdString = "";

            // Walks from the last byte to the first. Bytes 0x78 0x56 0x34 0x12 are therefore
            // appended in the order 0x12, 0x34, 0x56, 0x78.
            for (int i = nbrOfBytes - 1; i >= 0; i--)
            {
                bcdString += ByteHelper.ByteToHexString(bcdBytes[offset + i]);
            }

            return bcdString;
        }

        internal virtual int ProcessData(byte[] dataBytes, int offset)
        {
            return 0;
        }
    }
}
