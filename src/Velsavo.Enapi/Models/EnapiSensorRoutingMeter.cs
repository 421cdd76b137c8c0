/*
 * Holds one sensor routing entry and converts it to and from bytes: a 2-byte index, a 2-byte
 * manufacturer code, a 4-byte identification number, then optional version, device type and
 * suppression timer index bytes. Parsing reads each optional byte only when the payload length
 * covers it, while ToBytes adds version and device type only for firmware that accepts them and
 * pads unset fields with 0xff. Two entries match on identification number and manufacturer code
 * alone.
 */
using System;
using System.IO;

using Velsavo.Helpers;
using Velsavo.Mbus;
using Velsavo.Mbus.Models;
using Res = Velsavo.Enapi.Resources.Enapi;

namespace Velsavo.Enapi.Models
{
	public class EnapiSensorRoutingMeter : IEquatable<EnapiSensorRoutingMeter>
	{
		/// <summary>
		/// Sentinel indices: an entry with either value carries no meter identity, and IsValidMeter
		/// rejects both.
		/// </summary>
		public static readonly ushort INDEX_UNUSED = 0xffff;
		public static readonly ushort INDEX_MORE = 0xfffe;

		private static readonly byte[] MANUFACTURER_CODE_UNUSED = new byte[] { 0xff, 0xff };
		private static readonly byte[] IDENTIFICATION_NUMBER_UNUSED = new byte[] { 0xff, 0xff, 0xff, 0xff };
		private static readonly byte[] VERSION_UNUSED = new byte[] { 0xff };
		private static readonly byte[] DEVICE_TYPE_UNUSED = new byte[] { 0xff };

		public ushort Index { get; set; }
		public string ManufacturerCode { get; set; }
		public string IdentificationNumber { get; set; }
		public byte? Version { get; set; }
		public MbusDeviceType? DeviceType { get; set; }
		public byte? SuppressionTimerIndexValue { get; set; }
		/// <summary>
		/// Low seven bits of the raw byte; for example 0x83 and 0x03 both give 3.
		/// </summary>
		public byte? SuppressionTimerIndex { get => (SuppressionTimerIndexValue != null) ? Convert.ToByte(SuppressionTimerIndexValue.Value & 0b01111111) : (byte?)null; }
		public bool HasCustomSuppressionTimerIndex
		{
			get
			{
				if (SuppressionTimerIndexValue == null)
				{
					return false;
				}
				// Top bit set marks a custom index, so 0x83 yields true and 0x03 false.
				return (SuppressionTimerIndexValue.Value & 0b10000000) == 0b10000000;
			}
		}

		public EnapiSensorRoutingMeter() : this(INDEX_UNUSED) { }
		public EnapiSensorRoutingMeter(ushort index) : this(index, null, null) { }
		public EnapiSensorRoutingMeter(string manufacurerCode, string identificationNumber) : this(INDEX_UNUSED, manufacurerCode, identificationNumber) { }
		public EnapiSensorRoutingMeter(ushort index, string manufacurerCode, string identificationNumber)
		{
			Index = index;
			ManufacturerCode = manufacurerCode;
			IdentificationNumber = identificationNumber;
		}

		/// <summary>
		/// Returns null when payloadLength is under 8; byte 8 becomes Version, byte 9 DeviceType
		/// and byte 10 SuppressionTimerIndexValue, each only once payloadLength reaches 9, 10 or
		/// 11.
		/// </summary>
		public static EnapiSensorRoutingMeter CreateFromBytes(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset, uint payloadLength)
		{
			if (dataBytes == null)
			{
				throw new Exception(Res.MissingDataPacket);
			}
			// int minus uint is computed as long, so an offset past the array end gives a negative
			// remainder and throws instead of wrapping.
			if ((dataBytes.Length - dataBytesOffset) < payloadLength)
			{
				throw new Exception(Res.DataPacketTooShort);
			}

			EnapiSensorRoutingMeter meter = null;
			if (payloadLength >= 8)
			{
				ushort index = ByteHelper.BytesToUnsignedShort(dataBytes, dataBytesOffset);
				string manufCode = null, ident = null;
				// For a sentinel index both identity strings stay null, yet version, device type
				// and timer index bytes are still read when the payload covers them.
				if (IsValidMeter(index))
				{
					manufCode = MbusHelper.BytesToManufacturerCode(dataBytes, dataBytesOffset + 2);
					ident = MbusHelper.BytesToIdentificationNumber(dataBytes, dataBytesOffset + 4);
				}
				meter = new EnapiSensorRoutingMeter
				{
					Index = index,
					ManufacturerCode = manufCode,
					IdentificationNumber = ident,
				};
				if (payloadLength >= 9)
				{
					meter.Version = dataBytes[dataBytesOffset + 8];
				}
				if (payloadLength >= 10)
				{
					meter.DeviceType = (MbusDeviceType)dataBytes[dataBytesOffset + 9];
				}
				if (payloadLength >= 11)
				{
					meter.SuppressionTimerIndexValue = dataBytes[dataBytesOffset + 10];
				}
			}
			return meter;
		}

		public byte[] ToBytes(EnapiVersion version)
		{
			var stream = new MemoryStream();
			stream.Write(ByteHelper.UnsignedShortToBytes(Index), 0, 2);
			byte[] fieldBytes;
			if (!string.IsNullOrEmpty(ManufacturerCode))
			{
				fieldBytes = MbusHelper.ManufacturerCodeToBytes(ManufacturerCode);
				stream.Write(fieldBytes, 0, fieldBytes.Length);
			}
			else
			{
				stream.Write(MANUFACTURER_CODE_UNUSED, 0, MANUFACTURER_CODE_UNUSED.Length);
			}
			if (!string.IsNullOrEmpty(IdentificationNumber))
			{
				fieldBytes = MbusHelper.IdentificationNumberToBytes(IdentificationNumber);
				stream.Write(fieldBytes, 0, fieldBytes.Length);
			}
			else
			{
				stream.Write(IDENTIFICATION_NUMBER_UNUSED, 0, IDENTIFICATION_NUMBER_UNUSED.Length);
			}

			// && binds tighter than ||, so hardware model 1 with hardware version 1, or any Svn
			// below 1006, stops after index, manufacturer code and identification number; a null
			// HwModel never equals 1.
			if (version.HwModel == 1 && version.HwVersion == 1 || version.Svn < 1006)
			{
				return stream.ToArray();
			}

			if (Version != null)
			{
				stream.WriteByte(Version.Value);
			}
			else
			{
				stream.Write(VERSION_UNUSED, 0, VERSION_UNUSED.Length);
			}
			if (DeviceType != null)
			{
				stream.WriteByte((byte)DeviceType);
			}
			else
			{
				stream.Write(DEVICE_TYPE_UNUSED, 0, DEVICE_TYPE_UNUSED.Length);
			}
			return stream.ToArray();
		}

		public static bool IsValidMeter(int index)
		{
			return index != INDEX_UNUSED && index != INDEX_MORE;
		}

		public bool IsValidMeter()
		{
			return IsValidMeter(Index);
		}

		/// <summary>
		/// Index, Version, DeviceType and the timer index play no part in the comparison.
		/// </summary>
		public bool Equals(EnapiSensorRoutingMeter other)
		{
			if (other == null)
			{
				return false;
			}
			return Equals(other.ManufacturerCode, other.IdentificationNumber);
		}

		public bool Equals(string manufacturerCode, string identificationNumber)
		{
			bool isEqual = false;
			// A null or empty own identification number never matches; otherwise strings compare
			// case-insensitively under the current culture.
			if (!string.IsNullOrEmpty(IdentificationNumber) && IdentificationNumber.Equals(identificationNumber, StringComparison.CurrentCultureIgnoreCase))
			{
				if (!string.IsNullOrEmpty(ManufacturerCode))
				{
					isEqual = ManufacturerCode.Equals(manufacturerCode, StringComparison.CurrentCultureIgnoreCase);
				}
				else
				{
					// With no own manufacturer code, only a null or empty argument matches.
					isEqual = string.IsNullOrEmpty(manufacturerCode);
				}
			}
			return isEqual;
		}
	}
}
