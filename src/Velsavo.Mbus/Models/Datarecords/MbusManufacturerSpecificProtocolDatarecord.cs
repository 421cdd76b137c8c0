/*
 * Exposes the variable-length payload of this VIB as a raw byte array.
 */
using System;

namespace Velsavo.Mbus.Models.Datarecords
{
    public class MbusManufacturerSpecificProtocolDatarecord : AbstractMbusVariableLengthDatarecord
    {
        public static Dib.DataCodingType DIB_DATA_CODING = Datarecords.Dib.DataCodingType.VariableLength;
        public static byte[] VIB_BYTES = new byte[] { 0xFD, 0x76 };
        public Byte[] ManufacturerSpecificProtocol { get; private set; }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            int processed = base.ProcessData(dataBytes, offset);
            // Takes the payload that the base left in Data.
            this.ManufacturerSpecificProtocol = this.Data;
            return processed;
        }

        /// <summary>
        /// The LVAR byte is used directly as the value length: 0x10 gives 16 bytes and 0xC0 gives
        /// 192.
        /// </summary>
        protected override int ConvertLvarToValueLength(byte lvar)
        {
            return Convert.ToInt32(lvar);
        }
    }
}
