using Velsavo.Enapi.Resources;
using Velsavo.Helpers;
using System;
using System.Collections.Generic;
using System.IO;

namespace Velsavo.Enapi.Models
{
    /// <summary>
    /// Represents a modem upload time.
    /// </summary>
    public class EnapiModemUploadTime
    {
        /// <summary>
        /// Gets or sets the start time (minute) of upload.
        /// </summary>
        public ushort StartTime { get; set; }

        /// <summary>
        /// Gets or sets the days of week when uploads should occur (set to null if not used).
        /// </summary>
        public DayOfWeek[] DaysOfWeek { get; set; }

        /// <summary>
        /// Gets or sets the upload interval (minutes between uploads).
        /// </summary>
        public ushort Interval { get; set; }

        /// <summary>
        /// Gets or sets the number of weeks to repeat daily schedule in case an upload fails (set to null if not used).
        /// </summary>
        public byte? RepeatWeekly { get; set; }

        /// <summary>
        /// Gets or sets the days to repeat daily schedule in case an upload fails (set to null if not used).
        /// </summary>
        public uint? RepeatWeeklyDays { get; set; }

        /// <summary>
        /// Creates an instance of the <see cref="EnapiModemUploadTime"/> class from a byte array.
        /// </summary>
        /// <param name="version">The version of the protocol.</param>
        /// <param name="dataBytes">A byte array with the data to be converted.</param>
        /// <param name="payloadOffset">The offset in the byte array when the payload starts.</param>
        /// <param name="payloadLength">The length of the payload in bytes.</param>
        /// <returns>An instance of the <see cref="EnapiModemUploadTime"/> class.</returns>
        public static EnapiModemUploadTime CreateFromBytes(EnapiVersion version, byte[] dataBytes, uint payloadOffset, uint payloadLength)
        {
            if (dataBytes == null)
            {
                throw new Exception(Resources.Enapi.MissingDataPacket);
            }

            // This only checks that the buffer holds the declared payload. Each field read below
            // depends on payloadLength instead.
            if (dataBytes.Length - payloadOffset < payloadLength)
            {
                throw new Exception(Resources.Enapi.DataPacketTooShort);
            }

            // Verify contents of payload and header values
            bool versionAvailable = false;
            // At least 3 payload bytes (2 for start time, 1 for weekdays) must be present. A
            // 5-byte payload also carries the interval.
            if ((payloadLength >= (2 + 1 + 2)) && (payloadOffset + 5) <= dataBytes?.Length)
            {
                versionAvailable = true;
            }
            else
            {
                if ((payloadLength >= (2 + 1)) && (payloadOffset + 3) <= dataBytes?.Length)
                {
                    versionAvailable = true;
                }
            }

            if (!versionAvailable)
            {
                throw new Exception("Invalid header/payload contents detected");
            }

            EnapiModemUploadTime ret = new EnapiModemUploadTime();

            ret.StartTime = ByteHelper.BytesToUnsignedShort(dataBytes, payloadOffset, true);

            ret.DaysOfWeek = null;
            // Bit n maps to DayOfWeek n, so bit 0 is Sunday; e.g. 0x41 gives Sunday and Saturday.
            // A zero byte leaves DaysOfWeek null.
            byte weekdayValue = dataBytes[payloadOffset + 2];
            if (weekdayValue != 0x00)
            {
                List<DayOfWeek> days = new List<DayOfWeek>();
                for (int i = 0; i < 7; i++)
                {
                    if ((weekdayValue & (1 << i)) != 0)
                    {
                        days.Add((DayOfWeek)i);
                    }
                }

                ret.DaysOfWeek = days.ToArray();
            }

            // A 3- or 4-byte payload leaves Interval at 0.
            if (payloadLength >= (2 + 1 + 2))
            {
                ret.Interval = ByteHelper.BytesToUnsignedShort(dataBytes, payloadOffset + 3, true);
            }

            ret.RepeatWeeklyDays = null;
            // Offsets are start time 0-1, weekdays 2, interval 3-4, repeat days 5-8 and repeat
            // weekly 9. Each optional field is read only when the payload reaches its last byte.
            if (payloadLength >= (2 + 1 + 2 + 4))
            {
                ret.RepeatWeeklyDays = ByteHelper.BytesToUnsignedInt(dataBytes, payloadOffset + 5, true);
            }

            ret.RepeatWeekly = null;
            if (payloadLength >= (2 + 1 + 2 + 4 + 1))
            {
                ret.RepeatWeekly = dataBytes[payloadOffset + 9];
            }

            return ret;
        }

        /// <summary>
        /// Transforms this instance to a byte array.
        /// </summary>
        /// <param name="version">The ENAPI version for encoding the Modem Upload Time.</param>
        /// <returns>A byte array representing the content of this instance.</returns>
        public byte[] ToBytes(EnapiVersion version)
        {
            MemoryStream ms = new MemoryStream();

            // The layout matches CreateFromBytes: 5 bytes always, or 10 when the version gate
            // below passes.
            ms.Write(ByteHelper.UnsignedShortToBytes(StartTime, true), 0, 2);

            // If no weekday, then 0x7F should be used.
            if (DaysOfWeek != null)
            {
                // An empty array writes 0x00, which CreateFromBytes reads back as null. Null
                // itself is written as 0x7F, all seven day bits set. Duplicate days are harmless
                // because bits are ORed.
                byte weekdayByte = 0x00;
                foreach (var dayOfWeek in DaysOfWeek)
                {
                    weekdayByte |= (byte)(1 << (int)dayOfWeek);
                }

                ms.WriteByte(weekdayByte);
            }
            else
            {
                ms.Write(WEEKLY_DAYS_UNUSED, 0, WEEKLY_DAYS_UNUSED.Length);
            }

            ms.Write(ByteHelper.UnsignedShortToBytes(Interval, true), 0, 2);

            // A null version makes every comparison below false, so only the 5 base bytes are
            // written.
            int? firmwareVersion = version?.Version;
            if (firmwareVersion >= 30)
            {
                int? hardwareModel = version?.HwModel;
                if (hardwareModel == 1)
                {
                    int? svn = version?.Svn;
                    // Repeat days are written before repeat weekly so that offsets 5-8 and 9 line
                    // up with CreateFromBytes.
                    if (svn >= 1012)
                    {
                        // Write 4 bytes for RepeatWeeklyDays
                        if (RepeatWeeklyDays.HasValue)
                        {
                            ms.Write(ByteHelper.UnsignedIntToBytes(RepeatWeeklyDays.Value, true), 0, 4);
                        }
                        else
                        {
                            ms.Write(REPEAT_WEEKLY_DAYS_UNUSED, 0, REPEAT_WEEKLY_DAYS_UNUSED.Length);
                        }

                        // Write 1 byte for RepeatWeekly
                        if (RepeatWeekly.HasValue)
                        {
                            ms.WriteByte(RepeatWeekly.Value);
                        }
                        else
                        {
                            ms.Write(REPEAT_WEEKLY_UNUSED, 0, REPEAT_WEEKLY_UNUSED.Length);
                        }
                    }
                }
            }

            return ms.ToArray();
        }

        private static readonly byte[] WEEKLY_DAYS_UNUSED = new byte[] { 0x7f };
        private static readonly byte[] REPEAT_WEEKLY_UNUSED = new byte[] { 0x01 };
        private static readonly byte[] REPEAT_WEEKLY_DAYS_UNUSED = new byte[] { 0xff, 0xff, 0xff, 0xff };
    }
}
