/*
 * Converts between byte arrays and numbers, timestamps, and hex, BCD, MAC and IPv4 text, using
 * only stateless static methods. The number methods build on BitConverter, which uses the
 * machine's byte order. Each method compares the order the caller asked for with
 * BitConverter.IsLittleEndian and reverses the bytes when they differ. The readers that take an
 * offset copy a fixed number of bytes into a new buffer before converting them. The hex string
 * methods share ByteToHexString, so every byte is rendered as two upper-case hex digits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;

namespace Velsavo.Helpers
{
    public static class ByteHelper
    {

        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Number To Bytes

        /// <summary>
        /// BitConverter gives the bytes in machine order, so they are reversed only when the
        /// requested order differs from it. For example, 0x12345678 with useLittleEndian false on a
        /// little-endian machine gives 78 56 34 12, which is reversed to 12 34 56 78. The default
        /// output is little-endian on every machine.
        /// </summary>
        public static byte[] UnsignedIntToBytes(UInt32 value, bool useLittleEndian = true)
        {
            var valueBytes = BitConverter.GetBytes(value);
            if ((useLittleEndian && !BitConverter.IsLittleEndian) || (!useLittleEndian && BitConverter.IsLittleEndian))
            {
                Array.Reverse(valueBytes);
            }

            return valueBytes;
        }

        /// <summary>
        /// Follows the same reversal rule as UnsignedIntToBytes, but returns 8 bytes.
        /// </summary>
        public static byte[] UnsignedLongToBytes(UInt64 value, bool useLittleEndian = true)
        {
            var valueBytes = BitConverter.GetBytes(value);
            if ((useLittleEndian && !BitConverter.IsLittleEndian) || (!useLittleEndian && BitConverter.IsLittleEndian))
            {
                Array.Reverse(valueBytes);
            }

            return valueBytes;
        }

        /// <summary>
        /// Follows the same reversal rule as UnsignedIntToBytes, but returns 2 bytes.
        /// </summary>
        public static byte[] UnsignedShortToBytes(UInt16 value, bool useLittleEndian = true)
        {
            var valueBytes = BitConverter.GetBytes(value);
            if ((useLittleEndian && !BitConverter.IsLittleEndian) || (!useLittleEndian && BitConverter.IsLittleEndian))
            {
                Array.Reverse(valueBytes);
            }

            return valueBytes;
        }

        #endregion // Number To Bytes

        #region Bytes To Number

        /// <summary>
        /// Copies two bytes from dataOffset into a new array, so the reversal never changes the
        /// caller's array. Array.Copy throws ArgumentException if fewer than two bytes remain after
        /// the offset. For example, {0x12, 0x34} read big-endian gives 0x1234.
        /// </summary>
        public static UInt16 BytesToUnsignedShort(byte[] dataBytes, uint dataOffset, bool useLittleEndian = true)
        {
            byte[] retrievedBytes = new byte[2];
            Array.Copy(dataBytes, dataOffset, retrievedBytes, 0, 2);

            if ((useLittleEndian && !BitConverter.IsLittleEndian) || (!useLittleEndian && BitConverter.IsLittleEndian))
            {
                Array.Reverse(retrievedBytes);
            }

            return BitConverter.ToUInt16(retrievedBytes, 0);
        }

        /// <summary>
        /// Works like BytesToUnsignedShort, but the top bit is read as the sign. For example,
        /// {0xFF, 0xFE} read big-endian gives -2.
        /// </summary>
        public static short BytesToSignedShort(byte[] dataBytes, uint dataOffset, bool useLittleEndian = true)
        {
            byte[] retrievedBytes = new byte[2];
            Array.Copy(dataBytes, dataOffset, retrievedBytes, 0, 2);

            if ((useLittleEndian && !BitConverter.IsLittleEndian) || (!useLittleEndian && BitConverter.IsLittleEndian))
            {
                Array.Reverse(retrievedBytes);
            }

            return BitConverter.ToInt16(retrievedBytes, 0);
        }

        /// <summary>
        /// Reads four bytes from dataOffset, with the same copy-then-reverse steps and the same
        /// exception when too few bytes remain.
        /// </summary>
        public static UInt32 BytesToUnsignedInt(byte[] dataBytes, uint dataOffset, bool useLittleEndian = true)
        {
            byte[] retrievedBytes = new byte[4];
            Array.Copy(dataBytes, dataOffset, retrievedBytes, 0, 4);

            if ((useLittleEndian && !BitConverter.IsLittleEndian) || (!useLittleEndian && BitConverter.IsLittleEndian))
            {
                Array.Reverse(retrievedBytes);
            }

            return BitConverter.ToUInt32(retrievedBytes, 0);
        }

        /// <summary>
        /// Works like BytesToUnsignedInt, but returns the value as a signed 32-bit integer.
        /// </summary>
        public static int BytesToSignedInt(byte[] dataBytes, uint dataOffset, bool useLittleEndian = true)
        {
            byte[] retrievedBytes = new byte[4];
            Array.Copy(dataBytes, dataOffset, retrievedBytes, 0, 4);

            if ((useLittleEndian && !BitConverter.IsLittleEndian) || (!useLittleEndian && BitConverter.IsLittleEndian))
            {
                Array.Reverse(retrievedBytes);
            }

            return BitConverter.ToInt32(retrievedBytes, 0);
        }

        /// <summary>
        /// Reads eight bytes from dataOffset, with the same copy-then-reverse steps as the shorter
        /// readers.
        /// </summary>
        public static UInt64 BytesToUnsignedLong(byte[] dataBytes, uint dataOffset, bool useLittleEndian = true)
        {
            byte[] retrievedBytes = new byte[8];
            Array.Copy(dataBytes, dataOffset, retrievedBytes, 0, 8);

            if ((useLittleEndian && !BitConverter.IsLittleEndian) || (!useLittleEndian && BitConverter.IsLittleEndian))
            {
                Array.Reverse(retrievedBytes);
            }

            return BitConverter.ToUInt64(retrievedBytes, 0);
        }

        /// <summary>
        /// Works like BytesToUnsignedLong, but returns the value as a signed 64-bit integer.
        /// </summary>
        public static Int64 BytesToSignedLong(byte[] dataBytes, uint dataOffset, bool useLittleEndian = true)
        {
            byte[] retrievedBytes = new byte[8];
            Array.Copy(dataBytes, dataOffset, retrievedBytes, 0, 8);

            if ((useLittleEndian && !BitConverter.IsLittleEndian) || (!useLittleEndian && BitConverter.IsLittleEndian))
            {
                Array.Reverse(retrievedBytes);
            }

            return BitConverter.ToInt64(retrievedBytes, 0);
        }

        #endregion // Bytes To Number

        #region DateTime To Bytes (fixed offset 1/1-2000)

        /// <summary>
        /// Encodes a time as whole seconds since 2000-01-01, written as 4 bytes in little-endian
        /// order whatever the flag convention of the other writers. For example, 2000-01-02 00:00
        /// is 86400 seconds, 0x00015180, which gives the bytes 80 51 01 00.
        /// </summary>
        public static byte[] DateTimeToBytesRemoveOffset(DateTime value)
        {
            var offsetTime = new DateTime(2000, 01, 01);
            TimeSpan timespan = value - offsetTime;

            // The cast drops any fraction of a second, so a round trip through
            // BytesToDateTimeWithOffset loses sub-second precision.
            byte[] valueBytes = BitConverter.GetBytes((uint)timespan.TotalSeconds);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(valueBytes);
            }

            return valueBytes;
        }

        /// <summary>
        /// Reverses DateTimeToBytesRemoveOffset by reading 4 little-endian bytes at dataOffset as
        /// seconds and adding them to 2000-01-01. The result has DateTimeKind Unspecified.
        /// </summary>
        public static DateTime BytesToDateTimeWithOffset(byte[] dataBytes, uint dataOffset)
        {
            byte[] retrievedBytes = new byte[4];
            Array.Copy(dataBytes, dataOffset, retrievedBytes, 0, 4);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(retrievedBytes);
            }
            var timespan = TimeSpan.FromSeconds(BitConverter.ToUInt32(retrievedBytes, 0));
            return new DateTime(2000, 01, 01) + timespan;
        }

        #endregion // DateTime To Bytes

        #region Byte To String

        /// <summary>
        /// Convert.ToString gives lower-case digits without leading zeros, so the text is
        /// upper-cased and then left-padded to fillerWidth. The prefix goes before the padding. For
        /// example, 0x0A with prefix "0x" gives "0x0A".
        /// </summary>
        public static string ByteToHexString(byte dataByte, string prefix = "", char fillerChar = '0', uint fillerWidth = 0x02)
        {
            string stringValue = Convert.ToString(dataByte, 16).ToUpper();
            return prefix + stringValue.PadLeft(Convert.ToInt32(fillerWidth), fillerChar);
        }

        /// <summary>
        /// Pads to 8 digits by default. For example, 5 gives "101", which is padded to "00000101".
        /// </summary>
        public static string ByteToBinaryString(byte dataByte, string prefix = "", char fillerChar = '0', uint fillerWidth = 0x08)
        {
            string stringValue = Convert.ToString(dataByte, 2).ToUpper();
            return prefix + stringValue.PadLeft(Convert.ToInt32(fillerWidth), fillerChar);
        }

        #endregion // Byte To String

        #region String <-> Bytes

        /// <summary>
        /// Throws ArgumentException when the string is null or empty, or when its length is odd
        /// after all spaces are removed. For example, "12 34" becomes "1234", which gives {0x12,
        /// 0x34}.
        /// </summary>
        public static byte[] BcdStringToBytes(string bcdString)
        {
            if (string.IsNullOrEmpty(bcdString))
            {
                throw new ArgumentException(Resources.Helpers.MissingStringToExtactBytes);
            }

            bcdString = bcdString.Trim();
            bcdString = bcdString.Replace(" ", "");

            if (bcdString.Length % 2 != 0)
            {
                throw new ArgumentException(Resources.Helpers.FailedConvertingUnevenLengthStringToBytes);
            }

            int byteCount = bcdString.Length / 2;
            byte[] byteValues = new byte[byteCount];
            for (int i = 0; i < byteCount; i++)
            {
                string digits = bcdString.Substring(i * 2, 2);
                // Each pair is parsed in base 16, so a pair such as "1A" is accepted here too.
                // Non-hex characters make Convert.ToByte throw FormatException.
                byteValues[i] = Convert.ToByte(digits, 16);
            }

            return byteValues;
        }

        /// <summary>
        /// Reads up to maxLength bytes from dataOffset, stopping at the end of the array. A null
        /// array gives an empty string.
        /// </summary>
        public static string BytesToBcdString(byte[] dataBytes, uint maxLength, uint dataOffset = 0)
        {
            long length = dataBytes == null ? 0 : Math.Min(maxLength, dataBytes.Length - dataOffset);

            StringBuilder bcdString = new StringBuilder(Convert.ToInt32(length * 2));
            for (uint i = 0; dataBytes != null && i < length; i++)
            {
                byte datum = dataBytes[i + dataOffset];
                // Writes the high nibble and then the low nibble, each as a decimal integer. For
                // example, 0x12 gives "12". A nibble from 0 to 9 takes one character.
                bcdString.Append((datum >> 4) & 0x0F);
                bcdString.Append((datum & 0x0F));
            }

            return bcdString.ToString();
        }

        /// <summary>
        /// Uses the same null, empty and odd-length checks as BcdStringToBytes. For example, "0A
        /// FF" gives {0x0A, 0xFF}.
        /// </summary>
        public static byte[] HexStringToBytes(string hexString)
        {
            if (string.IsNullOrEmpty(hexString))
            {
                throw new ArgumentException(Resources.Helpers.MissingStringToExtactBytes);
            }

            hexString = hexString.Trim();
            hexString = hexString.Replace(" ", "");

            if (hexString.Length % 2 != 0)
            {
                throw new ArgumentException(Resources.Helpers.FailedConvertingUnevenLengthStringToBytes);
            }

            // Takes only the even indices, so each index starts a two-character pair that is
            // parsed in base 16.
            return Enumerable.Range(0, hexString.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(hexString.Substring(x, 2), 16)).ToArray();
        }

        /// <summary>
        /// Joins the bytes from dataOffset to the end of the array. A null array gives an empty
        /// string. For example, {0x0A, 0xFF} with spacing " " gives "0A FF".
        /// </summary>
        public static string BytesToHexString(byte[] dataBytes, uint dataOffset = 0, string bytePrefix = "", string spacing = "")
        {
            string hexString = string.Empty;
            for (uint i = dataOffset; dataBytes != null && i < dataBytes.Length; i++)
            {
                hexString += ByteToHexString(dataBytes[i], bytePrefix);
                // The spacing is added only between bytes, never after the last one.
                if (i + 1 < dataBytes.Length)
                {
                    hexString += spacing;
                }
            }

            return hexString;
        }
        #endregion // String <-> Bytes

        #region IP Address

        /// <summary>
        /// Needs six bytes starting at dataOffset, and throws ArgumentException when the array is
        /// null or too short. For example, it gives "00:1A:2B:3C:4D:5E".
        /// </summary>
        public static string BytesToMacAddress(byte[] dataBytes, uint dataOffset = 0)
        {
            long fromLength = dataBytes?.Length ?? 0;
            if (fromLength >= (dataOffset + 6))
            {
                string macAddress = "";
                for (int i = 0; i < 6; i++)
                {
                    macAddress += ByteToHexString(dataBytes[dataOffset + i]);
                    if (i + 1 < 6)
                    {
                        macAddress += ":";
                    }
                }
                return macAddress;
            }
            else
            {
                throw new ArgumentException(Resources.Helpers.MissingStringToExtactBytes);
            }
        }

        public static string BytesToIpAddress(byte[] dataBytes, uint dataOffset = 0)
        {
            long fromLength = dataBytes?.Length ?? 0;
            if (fromLength >= (dataOffset + 4))
            {
                string ipAddress = "";
                for (int i = 0; i < 4; i++)
                {
                    UInt16 ipByte = Convert.ToUInt16(dataBytes[dataOffset + i]);
                    ipAddress += ipByte.ToString();
                    if (i + 1 < 4)
                    {
                        ipAddress += ".";
                    }
                }
                return ipAddress;
            }
            else
            {
                throw new ArgumentException(Resources.Helpers.MissingStringToExtactBytes);
            }
        }

        /// <summary>
        /// Throws ArgumentException unless the text splits on '.' into exactly four parts.
        /// </summary>
        public static byte[] IpAddressToBytes(string ipAddress)
        {
            if (string.IsNullOrEmpty(ipAddress))
            {
                throw new ArgumentException(Resources.Helpers.MissingStringToExtactBytes);
            }

            string[] ipBytes = ipAddress.Split('.');
            if (ipBytes?.Length != 4)
            {
                throw new ArgumentException(Resources.Helpers.MissingStringToExtactBytes);
            }

            List<byte> bytes = new List<byte>();
            foreach (string ipByte in ipBytes)
            {
                // Each part is parsed as UInt16 and then narrowed to a byte. A value above 255
                // makes Convert.ToByte throw OverflowException, and an empty or non-numeric part
                // makes Convert.ToUInt16 throw FormatException.
                bytes.Add(Convert.ToByte(Convert.ToUInt16(ipByte)));
            }
            return bytes.ToArray();
        }

        #endregion // IP Address

        #region Misc

        /// <summary>
        /// Returns true only when every byte of subArray equals the bytes of array starting at
        /// arrayOffset.
        /// </summary>
        public static bool MatchesSubArray(byte[] array, uint arrayOffset, byte[] subArray)
        {
            // Returns false for a null array, a null or empty subArray, or too little room after
            // the offset. The subtraction is done in long, so an offset past the end gives a
            // negative room and the result is false.
            if (array != null && subArray != null && subArray.Length > 0 && subArray.Length <= (array.Length - arrayOffset))
            {
                for (uint i = 0; i < subArray.Length; i++)
                {
                    if (subArray[i] != array[i + arrayOffset])
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion // Misc
    }
}
