/*
 * Holds a start-time schedule entry and converts it to and from bytes: a 2-byte StartTime, a
 * day-of-week bitmask byte, a 4-byte RepeatWeeklyDays and a RepeatWeekly byte, with each
 * multi-byte field passed to ByteHelper with the extra true flag. Parsing leaves each trailing
 * field null when the payload is too short, and ToBytes adds trailing fields only for firmware
 * versions that accept them.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Velsavo.Helpers;
using Res = Velsavo.Enapi.Resources.Enapi;

namespace Velsavo.Enapi.Models
{
	public class EnapiStartTime
	{
		/// <summary>
		/// 0xff &gt;&gt; 1 is 0x7f, setting bits 0 through 6, one per day.
		/// </summary>
		private static readonly byte[] WEEKLY_DAYS_UNUSED = new byte[] { 0xff >> 1 };
		private static readonly byte[] REPEAT_WEEKLY_UNUSED = new byte[] { 0x01 };
		private static readonly byte[] REPEAT_WEEKLY_DAYS_UNUSED = new byte[] { 0xff, 0xff, 0xff, 0xff };

		public ushort StartTime { get; set; }

		public DayOfWeek[] DaysOfWeek { get; set; }

		public byte? RepeatWeekly { get; set; }

		public uint? RepeatWeeklyDays { get; set; }

		public static EnapiStartTime CreateFromBytes(EnapiVersion version, byte[] dataBytes, uint payloadOffset, uint payloadLength)
		{
			if (dataBytes == null)
			{
				throw new Exception(Res.MissingDataPacket);
			}
			if ((dataBytes.Length - payloadOffset) < payloadLength)
			{
				throw new Exception(Res.DataPacketTooShort);
			}

			var startTime = new EnapiStartTime();
			startTime.StartTime = ByteHelper.BytesToUnsignedShort(dataBytes, payloadOffset, true);
			startTime.DaysOfWeek = null;
			if (payloadLength >= 3)
			{
				// Bit d maps to (DayOfWeek)d, so 0x41 yields Sunday and Saturday; a zero mask
				// leaves DaysOfWeek null rather than an empty array.
				var daysOfWeekBits = dataBytes[payloadOffset + 2];
				if (daysOfWeekBits != 0)
				{
					var weekDays = new List<DayOfWeek>();
					for (var d = 0; d < 7; d++)
					{
						if ((daysOfWeekBits & (1 << d)) > 0)
						{
							weekDays.Add((DayOfWeek)d);
						}
					}
					startTime.DaysOfWeek = weekDays.ToArray();
				}
			}
			startTime.RepeatWeeklyDays = null;
			if (payloadLength >= 3 + 4)
			{
				startTime.RepeatWeeklyDays = ByteHelper.BytesToUnsignedInt(dataBytes, payloadOffset + 3, true);
			}
			startTime.RepeatWeekly = null;
			if (payloadLength >= 3 + 4 + 1)
			{
				startTime.RepeatWeekly = dataBytes[payloadOffset + 3 + 4];
			}
			return startTime;
		}

		public byte[] ToBytes(EnapiVersion version)
		{
			var stream = new MemoryStream();
			stream.Write(ByteHelper.UnsignedShortToBytes(StartTime, true), 0, 2);
			// A null version makes the lifted comparison false, so only the two StartTime bytes
			// are written.
			if (version?.Version >= 11)
			{
				if (DaysOfWeek != null)
				{
					byte dayValue = 0;
					foreach (DayOfWeek day in DaysOfWeek)
					{
						// A day listed twice sets the same bit once.
						dayValue |= (byte)(1 << (int)day);
					}
					stream.WriteByte(dayValue);
				}
				else
				{
					stream.Write(WEEKLY_DAYS_UNUSED, 0, WEEKLY_DAYS_UNUSED.Length);
				}
				// Repeat fields need Version 30 or later, hardware model 1 and Svn 1012 or later,
				// all at once; unset ones are written as placeholder bytes.
				if (version?.Version >= 30 && version?.HwModel == 1 && version?.Svn >= 1012)
				{
					if (RepeatWeeklyDays != null)
					{
						stream.Write(ByteHelper.UnsignedIntToBytes(RepeatWeeklyDays.Value, true), 0, 4);
					}
					else
					{
						stream.Write(REPEAT_WEEKLY_DAYS_UNUSED, 0, REPEAT_WEEKLY_DAYS_UNUSED.Length);
					}
					if (RepeatWeekly != null)
					{
						stream.WriteByte(RepeatWeekly.Value);
					}
					else
					{
						stream.Write(REPEAT_WEEKLY_UNUSED, 0, REPEAT_WEEKLY_UNUSED.Length);
					}
				}
			}
			return stream.ToArray();
		}
	}
}
