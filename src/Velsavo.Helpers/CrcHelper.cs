/*
 * Computes 16-bit CRCs for three preset parameter sets held in a static table. Calc finds the
 * entry for the requested Algorithm and starts the register at that entry's initial value. It then
 * folds each byte in, most significant bit first, reflecting the byte first when the entry says
 * so. At the end it reflects the register if required and XORs it with the output value. Every
 * entry has a null lookup table, so the bitwise path does the work.
 */
using System;
using System.Reflection;
using log4net;

namespace Velsavo.Helpers
{
    public class CrcHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Data

        public enum Algorithm
        {
            En13757,
            Modbus,
            Crc16IBM
        };

        /// <summary>
        /// Holds one parameter set. ReflectIn and ReflectOut let the left-shifting loop produce the
        /// results of bit-reversed algorithms.
        /// </summary>
        private class CrcAlgorithmData
        {
            internal Algorithm Algorithm;
            internal UInt16 InitValue;
            internal bool ReflectIn;
            internal bool ReflectOut;
            internal UInt16 XorOutValue;
            internal UInt16 Polynomial;
            /// <summary>
            /// When this is not null, Calc uses it to process a whole byte per step instead of
            /// shifting eight times.
            /// </summary>
            internal UInt16[] LookupTable;
        }

        /// <summary>
        /// Entries are found by their Algorithm field, so their order in the array does not matter.
        /// Modbus and Crc16IBM differ only in their initial value.
        /// </summary>
        static CrcAlgorithmData[] algorithmParams = new CrcAlgorithmData[]
            {
                new CrcAlgorithmData
                    {
                        Algorithm = Algorithm.En13757,
                        InitValue = 0,
                        ReflectIn = false,
                        ReflectOut = false,
                        XorOutValue = 0xFFFF,
                        Polynomial = 0x3D65,
                        LookupTable = null
                    },
                new CrcAlgorithmData
                    {
                        Algorithm = Algorithm.Modbus,
                        InitValue = 0xFFFF,
                        ReflectIn = true,
                        ReflectOut = true,
                        XorOutValue = 0,
                        Polynomial = 0x8005,
                        LookupTable = null
                    },
                new CrcAlgorithmData
                    {
                        Algorithm = Algorithm.Crc16IBM,
                        InitValue = 0,
                        ReflectIn = true,
                        ReflectOut = true,
                        XorOutValue = 0,
                        Polynomial = 0x8005,
                        LookupTable = null
                    }
            };

        #endregion    // Data

        /// <summary>
        /// Covers the whole array. A null array throws when Length is read.
        /// </summary>
        public static UInt16 Calc(Algorithm algorithm, byte[] bytes)
        {
            return Calc(algorithm, bytes, 0, Convert.ToUInt32(bytes.Length));
        }

        /// <summary>
        /// With len 0 the loop is skipped and only the final steps run. For example, En13757 gives
        /// 0 XOR 0xFFFF = 0xFFFF, and Modbus gives Reflect(0xFFFF) = 0xFFFF. An index past the end
        /// of the array throws IndexOutOfRangeException.
        /// </summary>
        public static UInt16 Calc(Algorithm algorithm, byte[] bytes, UInt32 offset, UInt32 len)
        {
            CrcAlgorithmData algorithmData = FindAlgorithmData(algorithm);
            if (algorithmData != null)
            {
                UInt16 crc = algorithmData.InitValue;
                for (int i = 0; i < len; i++)
                {
                    byte b = bytes[offset + i];
                    if (algorithmData.ReflectIn)
                    {
                        b = Reflect(b);
                    }

                    if (algorithmData.LookupTable != null) // Fast method, using lookup table
                    {
                        // The table is indexed by the register's top byte XORed with the input
                        // byte, which stands for eight shift steps at once.
                        int k = ((crc >> 8) ^ b) & 0xFF;
                        crc = Convert.ToUInt16(((crc << 8) ^ algorithmData.LookupTable[k]) & 0xFFFF);
                    }
                    else // Bitwise method
                    {
                        // Places the input byte in the top 8 bits, so the loop below tests each of
                        // its bits from the most significant down.
                        crc ^= Convert.ToUInt16(b << 8);
                        for (int j = 0; j < 8; j++) // loop through all bits in value
                        {
                            if ((crc & 0x8000) != 0)
                            {
                                // When the top bit is set, the shift drops it and the polynomial
                                // is XORed in. The mask keeps the result within 16 bits.
                                crc = Convert.ToUInt16(((crc << 1) ^ algorithmData.Polynomial) & 0xFFFF);
                            }
                            else
                            {
                                crc <<= 1;
                            }
                        }
                    }
                }

                if (algorithmData.ReflectOut)
                {
                    crc = Reflect(crc);
                }

                return (UInt16)(crc ^ algorithmData.XorOutValue);
            }

            // Reached when no table entry matches, for example an integer cast to Algorithm that
            // has no entry.
            throw new Exception($"Unsupported algorithm: {algorithm}");
        }

        /// <summary>
        /// Mirrors the bits, so bit i moves to bit 7 - i. For example, 0x01 becomes 0x80, and 0xE0
        /// becomes 0x07.
        /// </summary>
        private static byte Reflect(byte value)
        {
            byte reflectedValue = 0;
            for (int i = 0; i < 8; ++i) // For each bit in the byte
            {
                byte mask = (byte)(0x01 << i);
                if ((value & mask) != 0)
                {
                    byte reflectedMask = (byte)(0x01 << (7 - i));
                    reflectedValue |= reflectedMask;
                }
            }
            return reflectedValue;
        }

        /// <summary>
        /// Mirrors all 16 bits of the register. For example, 0x0001 becomes 0x8000.
        /// </summary>
        private static UInt16 Reflect(UInt16 value)
        {
            UInt16 reflectedValue = 0;
            for (int i = 0; i < 16; ++i) // For each bit in the UInt16
            {
                UInt16 mask = (UInt16)(0x01 << i);
                if ((value & mask) != 0)
                {
                    UInt16 reflectedMask = (UInt16)(0x01 << (15 - i));
                    reflectedValue |= reflectedMask;
                }
            }
            return reflectedValue;
        }

        /// <summary>
        /// Searches linearly and returns the first entry whose Algorithm matches, or null if none
        /// does.
        /// </summary>
        private static CrcAlgorithmData FindAlgorithmData(Algorithm algorithm)
        {
            foreach (CrcAlgorithmData algorithmData in algorithmParams)
            {
                if (algorithmData.Algorithm == algorithm)
                {
                    return algorithmData;
                }
            }

            return null;
        }
    }
}
