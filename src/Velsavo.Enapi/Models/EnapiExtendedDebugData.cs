/*
 * Parses a debug payload whose byte at the offset is a format flag field and whose remaining
 * bytes, up to the end of the array, are copied out as the debug data. SupportsFormat then tests
 * those flags against a single format value.
 */
using System;

namespace Velsavo.Enapi.Models
{
    public class EnapiExtendedDebugData
    {
        [Flags]
        public enum DebugDataFormatType : byte
        {
            ASCII = 0x01,

            Hex = 0x02
        }

        public byte DebugDataFormat { get; private set; }

        public byte[] DebugData { get; private set; }


        private EnapiExtendedDebugData()
        {

        }

        public static EnapiExtendedDebugData Create(byte[] dataBytes, uint dataBytesOffset = 0)
        {
            // At least one byte must exist at the offset for the format flags, otherwise this
            // throws instead of reading past the array.
            if (dataBytes == null || dataBytesOffset + 1 > dataBytes.Length)
            {
                throw new ArgumentException("Missing data");
            }

            byte dataFormat = dataBytes[dataBytesOffset];

            // The length runs to the array end, not to a payload length; for example, 10 bytes at
            // offset 2 give 7 debug bytes.
            long debugDataLen = dataBytes.Length - (dataBytesOffset + 1);
            byte[] debugData = new byte[debugDataLen];

            Array.Copy(dataBytes, dataBytesOffset + 1, debugData, 0, debugDataLen);

            EnapiExtendedDebugData ret = new EnapiExtendedDebugData();

            ret.DebugDataFormat = dataFormat;
            ret.DebugData = debugData;

            return ret;
        }

        public bool SupportsFormat(DebugDataFormatType format)
        {
            // True when any bit of the given format is set, so a format byte of 0x03 supports both
            // ASCII and Hex.
            return (this.DebugDataFormat & (byte)format) > 0;
        }
    }
}
