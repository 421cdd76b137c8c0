/*
 * Describes firmware as a short form (Version and Svn) or a long form adding Major and Minor, plus
 * device type and, for the short form, optional hardware model, hardware version and CPU index.
 * Instances are built from values or parsed from bytes, and the serializers in the other models
 * read Version, Svn, HwModel and HwVersion to decide which fields to emit.
 */
using System;

using Velsavo.Helpers;
using Velsavo.Mbus.Models;

namespace Velsavo.Enapi.Models
{
	public class EnapiVersion
	{
		public byte Version { get; set; }
		public byte Major { get; set; }
		public byte Minor { get; set; }
		public ushort Svn { get; set; }
		public bool IsLong { get; set; }
		public MbusDeviceType DeviceType { get; set; }
		public ushort? HwModel { get; set; }
		public ushort? HwVersion { get; set; }
		public byte? CpuIndex { get; set; }

		/// <summary>
		/// Short form with all numbers zero and the nullable hardware fields null.
		/// </summary>
		public EnapiVersion() : this((byte)0, (ushort)0, (MbusDeviceType)0) { }

		public EnapiVersion(byte version, ushort svn, MbusDeviceType deviceType)
		{
			IsLong = false;
			Version = version;
			Svn = svn;
			DeviceType = deviceType;
		}

		public EnapiVersion(byte version, ushort svn, MbusDeviceType deviceType, ushort hwModel, ushort hwVersion, byte cpuIndex)
		{
			IsLong = false;
			Version = version;
			Svn = svn;
			DeviceType = deviceType;
			HwModel = hwModel;
			HwVersion = hwVersion;
			CpuIndex = cpuIndex;
		}

		public EnapiVersion(byte version, byte major, byte minor, ushort svn, MbusDeviceType deviceType)
		{
			IsLong = true;
			Version = version;
			Major = major;
			Minor = minor;
			Svn = svn;
			DeviceType = deviceType;
		}

		/// <summary>
		/// Long layout is version, major, minor, 2-byte Svn, then an optional device type byte;
		/// short layout is version, 2-byte Svn, device type, 2-byte hardware model, 2-byte hardware
		/// version, CPU index. Each optional field is read only if the array extends past its last
		/// byte, so 9 bytes from the offset fill every short field and 6 fill up to HwModel; too
		/// few bytes for the mandatory fields throw.
		/// </summary>
		public EnapiVersion(bool isLong, byte[] dataBytes, uint dataBytesOffset = 0)
		{
			IsLong = isLong;
			if (isLong)
			{
				if (dataBytes.Length < dataBytesOffset + 5)
				{
					throw new Exception("Too few bytes to extract long version");
				}
				Version = dataBytes[dataBytesOffset + 0];
				Major = dataBytes[dataBytesOffset + 1];
				Minor = dataBytes[dataBytesOffset + 2];
				Svn = ByteHelper.BytesToUnsignedShort(dataBytes, dataBytesOffset + 3);
				if (dataBytes.Length > dataBytesOffset + 5)
				{
					DeviceType = (MbusDeviceType)dataBytes[dataBytesOffset + 5];
				}
			}
			else
			{
				if (dataBytes.Length < dataBytesOffset + 3)
				{
					throw new Exception("Too few bytes to extract version");
				}
				Version = dataBytes[dataBytesOffset + 0];
				Svn = ByteHelper.BytesToUnsignedShort(dataBytes, dataBytesOffset + 1);
				if (dataBytes.Length > dataBytesOffset + 3)
				{
					DeviceType = (MbusDeviceType)dataBytes[dataBytesOffset + 3];
				}
				if (dataBytes.Length > dataBytesOffset + 5)
				{
					HwModel = ByteHelper.BytesToUnsignedShort(dataBytes, dataBytesOffset + 4);
				}
				if (dataBytes.Length > dataBytesOffset + 7)
				{
					HwVersion = ByteHelper.BytesToUnsignedShort(dataBytes, dataBytesOffset + 6);
				}
				if (dataBytes.Length > dataBytesOffset + 8)
				{
					CpuIndex = dataBytes[dataBytesOffset + 8];
				}
			}
		}

		public string FwVersion
		{
			get
			{
				// For example 2, 1, 3 and 1010 give "2.1.3.1010" in long form, and 30 with 1012
				// gives "30.1012" in short form.
				if (IsLong)
				{
					return string.Format("{0}.{1}.{2}.{3}", Version, Major, Minor, Svn);
				}
				else
				{
					return string.Format("{0}.{1}", Version, Svn);
				}
			}
		}

		public override string ToString()
		{
			string version = FwVersion;
			string hardwareVersion = "";
			// With HwModel 1 and HwVersion 2 the result ends in ", HW M1 V2"; with neither set,
			// only FwVersion is returned.
			if (HwModel != null)
			{
				hardwareVersion += string.Format("M{0}", HwModel);
			}
			if (HwVersion != null)
			{
				if (!string.IsNullOrEmpty(hardwareVersion))
				{
					hardwareVersion += " ";
				}
				hardwareVersion += string.Format("V{0}", HwVersion);
			}
			if (!string.IsNullOrEmpty(hardwareVersion))
			{
				version += ", HW " + hardwareVersion;
			}
			return version;
		}
	}
}
