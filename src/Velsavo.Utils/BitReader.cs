/*
 * Reads unsigned values of 1 to 64 bits, or single flags, from a byte array through one bit
 * cursor, PositionBits, which every read advances by the bits it consumes. Within each byte, bits
 * are taken from the most significant down. Reads check the width and the bits left before moving
 * the cursor, so a rejected call leaves the position unchanged. Reset and SkipBits set the cursor
 * directly.
 */
using System;

namespace Velsavo.Utils
{
    public class BitReader
    {
        private readonly byte[] _data;

        public int PositionBits { get; private set; }

        public BitReader(byte[] data) => _data = data;

        public void Reset() => PositionBits = 0;

        /// <summary>
        /// This goes negative after SkipBits moves past the end, and from then on every read throws
        /// InvalidOperationException.
        /// </summary>
        public int RemainingBits => (_data.Length * 8) - PositionBits;

        public void SkipBits(int bitCount) => PositionBits += bitCount;

        public bool ReadAsBool(int bitCount)
        {
            if (bitCount != 1)
            {
                throw new ArgumentOutOfRangeException(nameof(bitCount), "bitCount must be 1!");
            }

            if (RemainingBits < bitCount)
            {
                throw new InvalidOperationException("Not enough bits remaining to read the requested number of bits.");
            }

            int pos = PositionBits++;
            int bytePos = pos / 8;
            // Cursor bit 0 is the top bit of byte 0, so pos 9 gives byte 1, offset 6, mask 0x40.
            int bitOffset = 7 - (pos % 8);
            return (_data[bytePos] & (1 << bitOffset)) != 0;
        }

        public uint ReadAsUint(int bitCount, bool littleEndian)
        {
            if (bitCount < 1 || bitCount > 32)
            {
                throw new ArgumentOutOfRangeException(nameof(bitCount), "bitCount must be between 1 and 32.");
            }

            if (RemainingBits < bitCount)
            {
                throw new InvalidOperationException("Not enough bits remaining to read the requested number of bits.");
            }

            uint result = 0;

            for (int i = 0; i < bitCount; ++i)
            {
                int pos = PositionBits++;
                int bytePos = pos / 8;
                int bitOffset = 7 - (pos % 8);
                bool set = (_data[bytePos] & (1 << bitOffset)) != 0;

                // Little-endian mode places each bit at a computed position. Big-endian shifts the
                // running value left and appends the bit, so reading 1,0,1 with bitCount 3 yields
                // 5.
                if (littleEndian)
                {
                    if (set)
                    {
                        result |= 1u << LittleEndianBit(i, bitCount);
                    }
                }
                else
                {
                    result <<= 1;
                    if (set)
                    {
                        result |= 1;
                    }
                }
            }

            return result;
        }

        public ulong ReadAsUlong(int bitCount, bool littleEndian)
        {
            if (bitCount < 1 || bitCount > 64)
            {
                throw new ArgumentOutOfRangeException(nameof(bitCount), "bitCount must be between 1 and 64.");
            }

            if (RemainingBits < bitCount)
            {
                throw new InvalidOperationException("Not enough bits remaining to read the requested number of bits.");
            }

            ulong result = 0;

            for (int i = 0; i < bitCount; ++i)
            {
                int pos = PositionBits++;
                int bytePos = pos / 8;
                int bitOffset = 7 - (pos % 8);
                bool set = (_data[bytePos] & (1 << bitOffset)) != 0;

                // The value is built the same way as in ReadAsUint, with a 64-bit accumulator and
                // shift.
                if (littleEndian)
                {
                    if (set)
                    {
                        result |= 1ul << LittleEndianBit(i, bitCount);
                    }
                }
                else
                {
                    result <<= 1;

                    if (set)
                    {
                        result |= 1;
                    }
                }
            }

            return result;
        }

        // Bytes least significant first, each byte's bits most significant first
        private static int LittleEndianBit(int i, int bitCount)
        {
            // Maps the i-th bit read to its position in the result. Each run of 8 read bits forms
            // one byte, and later bytes are more significant. A short final byte keeps its bits
            // top-down. For bitCount 12, reads 0..7 land at bits 7..0, and reads 8..11 land at
            // byteStart 8 plus Min(8,4)-1 minus 0..3, which is bits 11..8.
            int byteStart = (i / 8) * 8;
            return byteStart + Math.Min(8, bitCount - byteStart) - 1 - (i % 8);
        }
    }
}
