/*
 * Decodes a variable-length data field. The first byte (LVAR) gives both the kind of value and its
 * byte count. ProcessData stores the LVAR, derives ValueLength and LvarType from it, and copies
 * that many following bytes into Data. The public getters then read Data as an unsigned number,
 * signed BCD text or ASCII text; each one throws unless LvarType and the length fit. ToString
 * chooses the getter that matches the decoded type.
 */
using System;
using System.Linq;
using Velsavo.Helpers;

namespace Velsavo.Mbus.Models.Datarecords
{
    public abstract class AbstractMbusVariableLengthDatarecord : AbstractMbusBaseDatarecord
    {
        #region Enumerations

        /// <summary>
        /// Set only as a side effect of ConvertLvarToValueLength, so it has its default,
        /// BinaryNumber, until ProcessData has run.
        /// </summary>
        protected enum LvarTypeEnum
        {
            BinaryNumber = 0,
            BcdNumberNegative = 1,
            BcdNumberPositive = 2,
            TextString = 3,
        }

        #endregion Enumerations

        /// <summary>
        /// Extracted LVAR value
        /// <see cref="LvarTypeEnum"/> determines what the LVAR represents.
        /// <seealso cref="ConvertLvarToValueLength"/>
        /// </summary>
        protected LvarTypeEnum LvarType { get; set; }

        /// <summary>
        /// Count of data bytes after the LVAR byte, not counting the LVAR byte itself.
        /// </summary>
        protected int ValueLength { get; set; }

        protected byte Lvar { get; private set; }
        /// <summary>
        /// Holds exactly ValueLength bytes in buffer order, so once ProcessData has run the length
        /// checks below pass.
        /// </summary>
        protected byte[] Data { get; private set; }

        /// <summary>
        /// Extracted LVAR bytes (and data) reversed
        /// </summary>
        internal byte[] BinaryNumberBytes
        {
            get
            {
                if (LvarType != LvarTypeEnum.BinaryNumber) throw new InvalidOperationException("Unexpected LVAR. Value is NOT a binary number!");
                if (ValueLength > Data.Length) throw new InvalidOperationException("LVAR length is greater than the available data bytes");

                // Returns a reversed copy, so the last byte received comes first.
                return Data.Reverse().ToArray();
            }
        }

        /// <summary>
        /// LVAR value as actual binary number - assuming it is 64 bit enough (only support 16, 32, 64 bits)
        /// </summary>
        public UInt64 BinaryNumberUint64
        {
            get
            {
                if (LvarType != LvarTypeEnum.BinaryNumber) throw new InvalidOperationException("Unexpected LVAR. Value is NOT a binary number!");
                if (ValueLength > Data.Length) throw new InvalidOperationException("LVAR length is greater than the available data bytes");
                // The sized getters each need an exact length (8, 4, 2 or 1 bytes) and read Data
                // in buffer order without reversing it.
                if (ValueLength != 8) throw new InvalidOperationException("Unexpected value length!");

                return ByteHelper.BytesToUnsignedLong(Data, 0);
            }
        }

        /// <summary>
        /// LVAR value as actual binary number - assuming it is 32 bit enough (only support 16, 32, 64 bits)
        /// </summary>
        public UInt32 BinaryNumberUint32
        {
            get
            {
                if (LvarType != LvarTypeEnum.BinaryNumber) throw new InvalidOperationException("Unexpected LVAR. Value is NOT a binary number!");
                if (ValueLength > Data.Length) throw new InvalidOperationException("LVAR length is greater than the available data bytes");
                if (ValueLength != 4) throw new InvalidOperationException("Unexpected value length!");

                return ByteHelper.BytesToUnsignedInt(Data, 0);
            }
        }

        /// <summary>
        /// LVAR value as actual binary number - assuming it is 16 bit enough (only support 16, 32, 64 bits)
        /// </summary>
        public UInt16 BinaryNumberUint16
        {
            get
            {
                if (LvarType != LvarTypeEnum.BinaryNumber) throw new InvalidOperationException("Unexpected LVAR. Value is NOT a binary number!");
                if (ValueLength > Data.Length) throw new InvalidOperationException("LVAR length is greater than the available data bytes");
                if (ValueLength != 2) throw new InvalidOperationException("Unexpected value length!");

                return ByteHelper.BytesToUnsignedShort(Data, 0);
            }
        }

        /// <summary>
        /// LVAR value as actual binary number - assuming it is 8 bit enough (only support 16, 32, 64 bits)
        /// </summary>
        public Byte BinaryNumberUint8
        {
            get
            {
                if (LvarType != LvarTypeEnum.BinaryNumber) throw new InvalidOperationException("Unexpected LVAR. Value is NOT a binary number!");
                if (ValueLength > Data.Length) throw new InvalidOperationException("LVAR length is greater than the available data bytes");
                if (ValueLength != 1) throw new InvalidOperationException("Unexpected value length!");

                return Data[0];
            }
        }

        /// <summary>
        /// LVAR value as BCD number
        /// </summary>
        public String BcdNumber
        {
            get
            {
                if (LvarType != LvarTypeEnum.BcdNumberPositive && LvarType != LvarTypeEnum.BcdNumberNegative) throw new InvalidOperationException("Unexpected LVAR. Value is NOT a BCD number");
                if (ValueLength > Data.Length) throw new InvalidOperationException("LVAR length is greater than the available data bytes");
                // Unlike the binary getters, this needs an exact match. Data is reversed and the
                // byte count is passed along for conversion, and a leading minus is added for the
                // D0-DF LVAR range.
                if (ValueLength != Data.Length) throw new InvalidOperationException("Data leength doesn't match LVAR value");

                String value = ByteHelper.BytesToBcdString(Data.Reverse().ToArray(), Convert.ToUInt32(ValueLength));
                value = (LvarType == LvarTypeEnum.BcdNumberNegative) ? ("-" + value) : value;

                return value;

            }
        }

        /// <summary>
        /// LVAR value as ASCII value
        /// </summary>
        public String Text
        {
            get
            {
                if (LvarType != LvarTypeEnum.TextString) throw new InvalidOperationException("Unexpected LVAR. Value is NOT a text string");
                if (ValueLength > Data.Length) throw new InvalidOperationException("LVAR length is greater than the available data bytes");

                // The bytes are reversed before decoding. ASCIIEncoding turns any byte above 0x7F
                // into a question mark.
                var reversed = Data.Reverse().ToArray();

                var encoding = new System.Text.ASCIIEncoding();
                return encoding.GetString(reversed);
            }
        }

        internal override int ProcessData(byte[] dataBytes, int offset)
        {
            VerifyDataCoding(Dib.DataCodingType.VariableLength);

            // Both the LVAR byte and the data must be in the buffer, otherwise indexing throws.
            Lvar = dataBytes[offset];
            // Must come after Lvar is set, because the conversion tests the Lvar property and sets
            // LvarType.
            ValueLength = ConvertLvarToValueLength(Lvar);

            // Counts the bytes left after the LVAR byte. A 10-byte buffer with offset 3 leaves 6.
            int availableNbrOfDataBytes = dataBytes.Length - (offset + 1);
            if (ValueLength > availableNbrOfDataBytes)
            {
                throw new Exception(
                    $"Failed extracting LVAR datarecord as we expected {ValueLength} bytes but only have {availableNbrOfDataBytes} bytes in buffer");
            }

            Data = new byte[ValueLength];
            Array.Copy(dataBytes, offset + 1, Data, 0, ValueLength); // skipping LVAR

            // Reports LVAR plus data as consumed. LVAR 0xE4 yields 5.
            return 1 + ValueLength; // adding LVAR
        }

        protected virtual Int32 ConvertLvarToValueLength(byte lvar)
        {
            // Values above 0xF6 are rejected before any type is set.
            if (Lvar > 0xF6) throw new Exception("Reserved LVAR");

            int length;
            if (Lvar == 0xF6)
            {
                // 0xF6 and 0xF5 are fixed binary sizes of 64 and 48 bytes.
                length = 64;
                LvarType = LvarTypeEnum.BinaryNumber;
            }
            else if (Lvar == 0xF5)
            {
                length = 48;
                LvarType = LvarTypeEnum.BinaryNumber;
            }
            else if (Lvar >= 0xF0)
            {
                // F0 to F4 step by four bytes: F0 gives 16 and F4 gives 32.
                length = 4*(Lvar - 0xEC);
                LvarType = LvarTypeEnum.BinaryNumber;
            }
            else if (Lvar >= 0xE0)
            {
                // E0 to EF give binary numbers of 0 to 15 bytes, so E2 gives 2 bytes and
                // BinaryNumberUint16 can read it.
                length = Lvar - 0xE0;
                LvarType = LvarTypeEnum.BinaryNumber;
            }
            else if (Lvar >= 0xD0)
            {
                // D0 to DF give negative BCD of 0 to 15 bytes, so D3 gives 3 bytes.
                length = Lvar - 0xD0;
                LvarType = LvarTypeEnum.BcdNumberNegative;
            }
            else if (Lvar >= 0xC0)
            {
                // C0 to CF give positive BCD of 0 to 15 bytes.
                length = Lvar - 0xC0;
                LvarType = LvarTypeEnum.BcdNumberPositive;
            }
            else
            {
                // Anything below C0 is text whose byte count is the LVAR value itself, so 0x05
                // gives five characters.
                length = Convert.ToInt32(Lvar);
                LvarType = LvarTypeEnum.TextString;
            }

            return length;
        }


        public override String ToString()
        {
            switch (LvarType)
            {
                case LvarTypeEnum.BinaryNumber:
                    // Only lengths 8, 4, 2 and 1 are shown as numbers; the size getters would
                    // throw for any other length.
                    if (ValueLength == 8)
                        return BinaryNumberUint64.ToString();
                    if (ValueLength == 4)
                        return BinaryNumberUint32.ToString();
                    if (ValueLength == 2)
                        return BinaryNumberUint16.ToString();
                    if (ValueLength == 1)
                        return BinaryNumberUint8.ToString();

                    // Other binary lengths, such as 3 or 16 bytes, are printed as hex of the
                    // reversed bytes.
                    return ByteHelper.BytesToHexString(BinaryNumberBytes);

                case LvarTypeEnum.BcdNumberNegative:
                case LvarTypeEnum.BcdNumberPositive:
                    return BcdNumber;

                case LvarTypeEnum.TextString:
                    return Text;

                default:
                    // Reached only if LvarType holds a value outside the four defined members.
                    return String.Empty;
            }
        }
    }
}
