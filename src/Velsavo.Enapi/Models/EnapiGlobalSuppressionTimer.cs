/*
 * Wraps one raw byte whose low seven bits are the timer count and whose top bit selects hours when
 * set and minutes when clear; for example 0x85 reads as 5 hours.
 */
using System;

namespace Velsavo.Enapi.Models
{
	public class EnapiGlobalSuppressionTimer
	{
		public byte RawValue { get; set; }

		public byte Value { get { return Convert.ToByte(RawValue & 0b01111111); } }

		public EnapiGlobalSuppressionTimerUnit Unit
		{
			get
			{
				if ((RawValue & 0b10000000) > 0)
				{
					return EnapiGlobalSuppressionTimerUnit.Hours;
				}
				else
				{
					return EnapiGlobalSuppressionTimerUnit.Minutes;
				}
			}
			set
			{
				// Only bit 7 changes, so the count survives a unit switch.
				switch (value)
				{
					case EnapiGlobalSuppressionTimerUnit.Minutes:
						RawValue = (byte)(RawValue & 0b01111111);
						break;
					case EnapiGlobalSuppressionTimerUnit.Hours:
						RawValue = (byte)(RawValue | 0b10000000);
						break;
				}
			}
		}

		public EnapiGlobalSuppressionTimer(byte value)
		{
			RawValue = value;
		}
	}
}
