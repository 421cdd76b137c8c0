/*
 * Holds one wired meter routing entry and converts it to and from bytes: a 2-byte index, a 2-byte
 * manufacturer code, a 4-byte identification number, then version, device type, baudrate and
 * status bytes. Parsing needs at least 10 bytes and decodes identity fields only for non-sentinel
 * indices, while ToBytes writes every field whatever the firmware version, padding unset ones with
 * 0xff. Entries match on manufacturer code, identification number, version and device type
 * together.
 */
using System;

using Velsavo.Helpers;
using Velsavo.Mbus;
using Velsavo.Mbus.Models;
using Res = Velsavo.Enapi.Resources.Enapi;
using System.IO;

namespace Velsavo.Enapi.Models
{
	public class EnapiWiredMeterRouting : IEquatable<EnapiWiredMeterRouting>
	{
		/// <summary>
		/// Sentinel indices for entries without a meter identity; IsValidMeter rejects both.
		/// </summary>
		public static readonly ushort INDEX_UNUSED = 0xffff;
		public static readonly ushort INDEX_MORE = 0xfffe;

		private static readonly byte[] MANUFACTURER_CODE_UNUSED = new byte[] { 0xff, 0xff };
		private static readonly byte[] IDENTIFICATION_NUMBER_UNUSED = new byte[] { 0xff, 0xff, 0xff, 0xff };
		private static readonly byte[] VERSION_UNUSED = new byte[] { 0xff };
		private static readonly byte[] DEVICE_TYPE_UNUSED = new byte[] { 0xff };
		private static readonly byte[] BAUDRATE_UNUSED = new byte[] { 0xff };
		private static readonly byte[] STATUS_UNUSED = new byte[] { 0xff };

		public ushort Index { get; set; }
		public string ManufacturerCode { get; set; }
		public string IdentificationNumber { get; set; }
		public byte? Version { get; set; }
		public MbusDeviceType? DeviceType { get; set; }
		public EnapiWiredMeterRoutingBaudrate? Baudrate { get; set; }
		public EnapiWiredMeterRoutingStatus? Status { get; set; }

		public EnapiWiredMeterRouting() : this(INDEX_UNUSED) { }
		public EnapiWiredMeterRouting(ushort index) : this(index, null, null, null, null) { }
		public EnapiWiredMeterRouting(string manufacurerCode, string identificationNumber) : this(INDEX_UNUSED, manufacurerCode, identificationNumber, null, null) { }
		/// <summary>
		/// Baudrate and Status are left null by every constructor and get values through
		/// CreateFromBytes or the property setters.
		/// </summary>
		public EnapiWiredMeterRouting(ushort index, string manufacurerCode, string identificationNumber, byte? version, MbusDeviceType? deviceType)
		{
			Index = index;
			ManufacturerCode = manufacurerCode;
			IdentificationNumber = identificationNumber;
			Version = version;
			DeviceType = deviceType;
		}

		/// <summary>
		/// Returns null when payloadLength is under 10; baudrate is read from byte 10 when the
		/// payload exceeds 10 bytes and status from byte 11 when it exceeds 11.
		/// </summary>
		public static EnapiWiredMeterRouting CreateFromBytes(EnapiVersion version, byte[] dataBytes, uint dataBytesOffset, uint payloadLength)
		{
			if (dataBytes == null)
			{
				throw new Exception(Res.MissingDataPacket);
			}
			// int minus uint is computed as long, so an offset past the array end gives a negative
			// remainder and throws.
			if ((dataBytes.Length - dataBytesOffset) < payloadLength)
			{
				throw new Exception(Res.DataPacketTooShort);
			}

			EnapiWiredMeterRouting meter = null;
			if (payloadLength >= 10)
			{
				ushort index = ByteHelper.BytesToUnsignedShort(dataBytes, dataBytesOffset);
				string manufCode = null, ident = null;
				byte? ver = null;
				MbusDeviceType? deviceType = null;
				// For a sentinel index, manufacturer code, identification number, version and
				// device type all stay null, unlike the sensor routing entry, which still reads
				// its version and device type bytes.
				if (IsValidMeter(index))
				{
					manufCode = MbusHelper.BytesToManufacturerCode(dataBytes, dataBytesOffset + 2);
					ident = MbusHelper.BytesToIdentificationNumber(dataBytes, dataBytesOffset + 4);
					ver = dataBytes[dataBytesOffset + 8];
					deviceType = (MbusDeviceType)dataBytes[dataBytesOffset + 9];
				}
				EnapiWiredMeterRoutingBaudrate? baudrate = null;
				if (payloadLength > 10)
				{
					baudrate = (EnapiWiredMeterRoutingBaudrate)dataBytes[dataBytesOffset + 10];
				}
				EnapiWiredMeterRoutingStatus? status = null;
				if (payloadLength > 11)
				{
					status = (EnapiWiredMeterRoutingStatus)dataBytes[dataBytesOffset + 11];
				}
				meter = new EnapiWiredMeterRouting
				{
					Index = index,
					ManufacturerCode = manufCode,
					IdentificationNumber = ident,
					Version = ver,
					DeviceType = deviceType,
					Baudrate = baudrate,
					Status = status,
				};
			}
			return meter;
		}

		/// <summary>
		/// Fields are written in the order CreateFromBytes reads them, each unset nullable byte as
		/// one 0xff and unset strings as 0xff runs of 2 or 4 bytes.
		/// </summary>
		public byte[] ToBytes(EnapiVersion version)
		{
			var stream = new MemoryStream();
			stream.Write(ByteHelper.UnsignedShortToBytes(Index), 0, 2);
			if (!string.IsNullOrEmpty(ManufacturerCode))
			{
				var manufacturerCodeBytes = MbusHelper.ManufacturerCodeToBytes(ManufacturerCode);
				stream.Write(manufacturerCodeBytes, 0, manufacturerCodeBytes.Length);
			}
			else
			{
				stream.Write(MANUFACTURER_CODE_UNUSED, 0, MANUFACTURER_CODE_UNUSED.Length);
			}
			if (!string.IsNullOrEmpty(IdentificationNumber))
			{
				var identificationNumberBytes = MbusHelper.IdentificationNumberToBytes(IdentificationNumber);
				stream.Write(identificationNumberBytes, 0, identificationNumberBytes.Length);
			}
			else
			{
				stream.Write(IDENTIFICATION_NUMBER_UNUSED, 0, IDENTIFICATION_NUMBER_UNUSED.Length);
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
				stream.WriteByte((byte)DeviceType.Value);
			}
			else
			{
				stream.Write(DEVICE_TYPE_UNUSED, 0, DEVICE_TYPE_UNUSED.Length);
			}
			if (Baudrate != null)
			{
				stream.WriteByte((byte)Baudrate.Value);
			}
			else
			{
				stream.Write(BAUDRATE_UNUSED, 0, BAUDRATE_UNUSED.Length);
			}
			if (Status != null)
			{
				stream.WriteByte((byte)Status.Value);
			}
			else
			{
				stream.Write(STATUS_UNUSED, 0, STATUS_UNUSED.Length);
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

		public bool Equals(EnapiWiredMeterRouting other)
		{
			if (other != null)
			{
				return Equals(other.ManufacturerCode, other.IdentificationNumber, other.Version, other.DeviceType);
			}
			return false;
		}

		/// <summary>
		/// Index, Baudrate and Status are ignored; a null or empty own identification number or
		/// manufacturer code never matches, strings compare case-insensitively under the current
		/// culture, and a null Version or DeviceType matches only null.
		/// </summary>
		public bool Equals(string manufacturerCode, string identificationNumber, byte? version, MbusDeviceType? deviceType)
		{
			if (!string.IsNullOrEmpty(IdentificationNumber) && IdentificationNumber.Equals(identificationNumber, StringComparison.CurrentCultureIgnoreCase)
				&& !string.IsNullOrEmpty(ManufacturerCode) && ManufacturerCode.Equals(manufacturerCode, StringComparison.CurrentCultureIgnoreCase)
				&& Version == version && DeviceType == deviceType)
			{
				return true;
			}
			return false;
		}
	}
}
