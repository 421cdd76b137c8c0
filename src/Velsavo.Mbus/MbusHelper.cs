/*
 * Turns raw M-Bus traffic into header and data record objects and back again. DecodePacket cuts
 * one checksummed frame out of a receive buffer. The link and transport header decoders then read
 * fixed offsets of that frame. GenerateIV builds a 16-byte initialisation vector from the decoded
 * headers, and DecryptData or EncryptData work on whole 16-byte AES-CBC blocks.
 * ExtractAllDataRecords walks a plain payload record by record, choosing each record's type from
 * the static Mappings table. Encoders mirror the decoders, so field order on both sides must stay
 * aligned; the only shared state is the read-only Mappings table and the logger.
 */
using log4net;
using Velsavo.Helpers;
using Velsavo.Mbus.Models;
using Velsavo.Mbus.Models.Datarecords;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Velsavo.Mbus
{
    /// <summary>
    /// Holds no state apart from the two static readonly fields, so its methods can be called in
    /// any order. Each encoder expects a header shaped like the one its matching decoder produces.
    /// </summary>
    public static class MbusHelper
    {
        /// <summary>
        /// DecodePacket scans for this byte to find where a frame begins; everything before it is
        /// skipped.
        /// </summary>
        public const byte FRAME_START_BYTE = 0x68;
        /// <summary>
        /// Must directly follow the checksum byte for DecodePacket to accept a frame.
        /// </summary>
        public const byte FRAME_STOP_BYTE = 0x16;

        /// <summary>
        /// Lookup table that turns a parsed DIB/VIB pair into a fresh data record object; it is
        /// searched in insertion order.
        /// </summary>
        private class DatarecordMappingCollection : List<DatarecordMapping>
        {
            /// <summary>
            /// Walks the mappings in list order and returns a new instance of the first type whose
            /// data coding equals the DIB's and whose VIB bytes match the record's VIB from index
            /// 0. Returns null when none matches. Because the first hit wins, an earlier mapping
            /// shadows any later one with the same coding and a VIB that also matches.
            /// </summary>
            public AbstractMbusBaseDatarecord FindMatchingDatarecord(Dib dib, Vib vib)
            {
                foreach (DatarecordMapping mapping in this)
                {
                    if (mapping.DataCoding == dib.DataCoding && ByteHelper.MatchesSubArray(vib.Bytes, 0, mapping.Vib) == true)
                    {
                        // A new object is created on every call, so records never share state.
                        // Each mapped type needs a public parameterless constructor or Activator
                        // throws.
                        return (AbstractMbusBaseDatarecord)Activator.CreateInstance(mapping.Type);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Triple of data coding, VIB byte pattern and record type; the values are set only by the
        /// constructor.
        /// </summary>
        private class DatarecordMapping
        {
            public Dib.DataCodingType DataCoding { get; private set; }
            public byte[] Vib { get; private set; }
            public Type Type { get; private set; }

            public DatarecordMapping(Dib.DataCodingType dataCoding, byte[] vib, Type type)
            {
                DataCoding = dataCoding;
                Vib = vib;
                Type = type;
            }
        }

        private static readonly ILog Logger = LogManager.GetLogger(typeof(MbusHelper));
        
        /// <summary>
        /// Built once when the class is first used and only read afterwards. Order matters because
        /// FindMatchingDatarecord returns the first match. When adding a record type, supply its
        /// DIB_DATA_CODING and VIB_BYTES and place it before any entry whose pattern would also
        /// match it.
        /// </summary>
        private static readonly DatarecordMappingCollection Mappings = new DatarecordMappingCollection() 
        {
            new DatarecordMapping(MbusBusCurrentDatarecord.DIB_DATA_CODING, MbusBusCurrentDatarecord.VIB_BYTES, typeof(MbusBusCurrentDatarecord)),
            new DatarecordMapping(MbusCumulativeCounterDatarecord.DIB_DATA_CODING, MbusCumulativeCounterDatarecord.VIB_BYTES, typeof(MbusCumulativeCounterDatarecord)),
            new DatarecordMapping(MbusDataContainerDatarecord.DIB_DATA_CODING, MbusDataContainerDatarecord.VIB_BYTES, typeof(MbusDataContainerDatarecord)),
            new DatarecordMapping(MbusDigitalInputDatarecord.DIB_DATA_CODING, MbusDigitalInputDatarecord.VIB_BYTES, typeof(MbusDigitalInputDatarecord)),
            new DatarecordMapping(MbusDimensionless12DigitBcdDatarecord.DIB_DATA_CODING, MbusDimensionless12DigitBcdDatarecord.VIB_BYTES, typeof(MbusDimensionless12DigitBcdDatarecord)),
            new DatarecordMapping(MbusDimensionless8BitIntegerDatarecord.DIB_DATA_CODING, MbusDimensionless8BitIntegerDatarecord.VIB_BYTES, typeof(MbusDimensionless8BitIntegerDatarecord)),
            new DatarecordMapping(MbusDimensionless16BitIntegerDatarecord.DIB_DATA_CODING, MbusDimensionless16BitIntegerDatarecord.VIB_BYTES, typeof(MbusDimensionless16BitIntegerDatarecord)),
            new DatarecordMapping(MbusDimensionless32BitIntegerDatarecord.DIB_DATA_CODING, MbusDimensionless32BitIntegerDatarecord.VIB_BYTES, typeof(MbusDimensionless32BitIntegerDatarecord)),
            new DatarecordMapping(MbusDimensionless64BitIntegerDatarecord.DIB_DATA_CODING, MbusDimensionless64BitIntegerDatarecord.VIB_BYTES, typeof(MbusDimensionless64BitIntegerDatarecord)),
            new DatarecordMapping(MbusDurationDatarecord.DIB_DATA_CODING, MbusDurationDatarecord.VIB_BYTES, typeof(MbusDurationDatarecord)),
            new DatarecordMapping(MbusErrorMessage8BitIntegerDatarecord.DIB_DATA_CODING, MbusErrorMessage8BitIntegerDatarecord.VIB_BYTES, typeof(MbusErrorMessage8BitIntegerDatarecord)),
            new DatarecordMapping(MbusErrorMessage16BitIntegerDatarecord.DIB_DATA_CODING, MbusErrorMessage16BitIntegerDatarecord.VIB_BYTES, typeof(MbusErrorMessage16BitIntegerDatarecord)),
            new DatarecordMapping(MbusExternalTemperatureDatarecord.DIB_DATA_CODING, MbusExternalTemperatureDatarecord.VIB_BYTES, typeof(MbusExternalTemperatureDatarecord)),
            new DatarecordMapping(MbusFabricationNumberDatarecord.DIB_DATA_CODING, MbusFabricationNumberDatarecord.VIB_BYTES, typeof(MbusFabricationNumberDatarecord)),
            new DatarecordMapping(MbusManufacturerSpecificProtocolDatarecord.DIB_DATA_CODING, MbusManufacturerSpecificProtocolDatarecord.VIB_BYTES, typeof(MbusManufacturerSpecificProtocolDatarecord)),
            new DatarecordMapping(MbusMessageIdentificationNumberDatarecord.DIB_DATA_CODING, MbusMessageIdentificationNumberDatarecord.VIB_BYTES, typeof(MbusMessageIdentificationNumberDatarecord)),
            new DatarecordMapping(MbusModelVersionDatarecord.DIB_DATA_CODING, MbusModelVersionDatarecord.VIB_BYTES, typeof(MbusModelVersionDatarecord)),
            new DatarecordMapping(MbusOmsGroupDatarecord.DeviceStatusSmokeAlarm.DIB_DATA_CODING, MbusOmsGroupDatarecord.DeviceStatusSmokeAlarm.VIB_BYTES, typeof(MbusOmsGroupDatarecord.DeviceStatusSmokeAlarm)),
            new DatarecordMapping(MbusOmsGroupDatarecord.NbrOfAlarms.DIB_DATA_CODING, MbusOmsGroupDatarecord.NbrOfAlarms.VIB_BYTES, typeof(MbusOmsGroupDatarecord.NbrOfAlarms)),
            new DatarecordMapping(MbusOmsGroupDatarecord.NbrOfFunctionTests.DIB_DATA_CODING, MbusOmsGroupDatarecord.NbrOfFunctionTests.VIB_BYTES, typeof(MbusOmsGroupDatarecord.NbrOfFunctionTests)),
            new DatarecordMapping(MbusOnTimeDatarecord.DIB_DATA_CODING, MbusOnTimeDatarecord.VIB_BYTES, typeof(MbusOnTimeDatarecord)), 
            new DatarecordMapping(MbusDateTimeFormatFDatarecord.DIB_DATA_CODING, MbusDateTimeFormatFDatarecord.VIB_BYTES, typeof(MbusDateTimeFormatFDatarecord)),
            new DatarecordMapping(MbusDateTimeFormatIDatarecord.DIB_DATA_CODING, MbusDateTimeFormatIDatarecord.VIB_BYTES, typeof(MbusDateTimeFormatIDatarecord)),
            new DatarecordMapping(MbusParameterSetIdentificationDatarecord.DIB_DATA_CODING, MbusParameterSetIdentificationDatarecord.VIB_BYTES, typeof(MbusParameterSetIdentificationDatarecord)),
            new DatarecordMapping(MbusPressureDatarecord.DIB_DATA_CODING, MbusPressureDatarecord.VIB_BYTES, typeof(MbusPressureDatarecord)),
            new DatarecordMapping(MbusRelativeHumidity8BitIntegerDatarecord.DIB_DATA_CODING, MbusRelativeHumidity8BitIntegerDatarecord.VIB_BYTES, typeof(MbusRelativeHumidity8BitIntegerDatarecord)),
            new DatarecordMapping(MbusRelativeHumidity16BitIntegerDatarecord.DIB_DATA_CODING, MbusRelativeHumidity16BitIntegerDatarecord.VIB_BYTES, typeof(MbusRelativeHumidity16BitIntegerDatarecord)),
            new DatarecordMapping(MbusRelativeRssiDatarecord.DIB_DATA_CODING, MbusRelativeRssiDatarecord.VIB_BYTES, typeof(MbusRelativeRssiDatarecord)),
            new DatarecordMapping(MbusRssiDatarecord.DIB_DATA_CODING, MbusRssiDatarecord.VIB_BYTES, typeof(MbusRssiDatarecord)),
            new DatarecordMapping(MbusSerial32BitIntegerDatarecord.DIB_DATA_CODING, MbusSerial32BitIntegerDatarecord.VIB_BYTES, typeof(MbusSerial32BitIntegerDatarecord)),
            new DatarecordMapping(MbusSerial64BitIntegerDatarecord.DIB_DATA_CODING, MbusSerial64BitIntegerDatarecord.VIB_BYTES, typeof(MbusSerial64BitIntegerDatarecord)),
            new DatarecordMapping(MbusSlaveAddressDatarecord.DIB_DATA_CODING, MbusSlaveAddressDatarecord.VIB_BYTES, typeof(MbusSlaveAddressDatarecord)),
            new DatarecordMapping(MbusSpecialSupplierInformation8BitIntegerDatarecord.DIB_DATA_CODING, MbusSpecialSupplierInformation8BitIntegerDatarecord.VIB_BYTES, typeof(MbusSpecialSupplierInformation8BitIntegerDatarecord)),
            new DatarecordMapping(MbusSpecialSupplierInformation16BitIntegerDatarecord.DIB_DATA_CODING, MbusSpecialSupplierInformation16BitIntegerDatarecord.VIB_BYTES, typeof(MbusSpecialSupplierInformation16BitIntegerDatarecord)),
            new DatarecordMapping(MbusTimeDurationInMinutesDatarecord.DIB_DATA_CODING, MbusTimeDurationInMinutesDatarecord.VIB_BYTES, typeof(MbusTimeDurationInMinutesDatarecord)),
            new DatarecordMapping(MbusTimeDurationInSecondsDatarecord.DIB_DATA_CODING, MbusTimeDurationInSecondsDatarecord.VIB_BYTES, typeof(MbusTimeDurationInSecondsDatarecord)),
            new DatarecordMapping(MbusTotalOperatingTimeDatarecord.DIB_DATA_CODING, MbusTotalOperatingTimeDatarecord.VIB_BYTES, typeof(MbusTotalOperatingTimeDatarecord)),
            new DatarecordMapping(MbusUsedRoutingSlotsDatarecord.DIB_DATA_CODING, MbusUsedRoutingSlotsDatarecord.VIB_BYTES, typeof(MbusUsedRoutingSlotsDatarecord)),
            new DatarecordMapping(MbusVersion16BitIntegerDatarecord.DIB_DATA_CODING, MbusVersion16BitIntegerDatarecord.VIB_BYTES, typeof(MbusVersion16BitIntegerDatarecord)),
            new DatarecordMapping(MbusVersionTextDatarecord.DIB_DATA_CODING, MbusVersionTextDatarecord.VIB_BYTES, typeof(MbusVersionTextDatarecord)),
            new DatarecordMapping(MbusVoltageDatarecord.DIB_DATA_CODING, MbusVoltageDatarecord.VIB_BYTES, typeof(MbusVoltageDatarecord)),
            new DatarecordMapping(MbusWmbusDataContainerDatarecord.DIB_DATA_CODING, MbusWmbusDataContainerDatarecord.VIB_BYTES, typeof(MbusWmbusDataContainerDatarecord))
        };

        /// <summary>
        /// Returns false for null or empty text without touching the regex; otherwise the
        /// RegExHelper pattern alone decides the answer.
        /// </summary>
        public static bool IsValidIdentificationNumber(string identificationNumber)
        {
            if (string.IsNullOrEmpty(identificationNumber) == true)
            {
                return false;
            }

            if (Regex.IsMatch(identificationNumber, RegExHelper.MbusIdentificationNumber()) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same shape as IsValidIdentificationNumber: null or empty gives false, and everything
        /// else is decided by the manufacturer code pattern. The text is not trimmed here, unlike
        /// in ManufacturerCodeToBytes.
        /// </summary>
        public static bool IsValidManufacturerCode(string manufacturerCode)
        {
            if (string.IsNullOrEmpty(manufacturerCode) == true)
            {
                return false;
            }

            if (Regex.IsMatch(manufacturerCode, RegExHelper.MbusManufacturerCode()) == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses the 8-character identification number as hex and reverses the resulting bytes, so
        /// the last character pair ends up first in the array. BytesToIdentificationNumber undoes
        /// this by reading from the highest index down.
        /// </summary>
        public static byte[] IdentificationNumberToBytes(string identifier)
        {
            // The three checks run in order, so a 7-character string fails on length before the
            // pattern is ever consulted. Every failure throws a plain Exception with a resource
            // message.
            if (string.IsNullOrEmpty(identifier) == true)
            {
                throw new Exception(Velsavo.Mbus.Resources.Mbus.FailedConvertingIdentificationNumberToBytes);
            }

            if (identifier.Length != 8)
            {
                throw new Exception(Velsavo.Mbus.Resources.Mbus.InvalidIdentificationNumberLength);
            }

            if (IsValidIdentificationNumber(identifier) == false)
            {
                throw new Exception(string.Format(Velsavo.Mbus.Resources.Mbus.InvalidIdentificationNumber, identifier));
            }

            byte[] bytes = ByteHelper.HexStringToBytes(identifier);

            Array.Reverse(bytes);

            return bytes;
        }

        /// <summary>
        /// Builds the text from nbrOfBytes bytes starting at dataBytesOffset, highest address
        /// first, two hex characters per byte; for example, bytes 78 56 34 12 read back as
        /// "12345678". Throws ArgumentException on null input or when the range runs past the end
        /// of the array.
        /// </summary>
        public static string BytesToIdentificationNumber(byte[] dataBytes, uint dataBytesOffset, uint nbrOfBytes = 4)
        {
            if (dataBytes == null || dataBytesOffset + nbrOfBytes > dataBytes.Length)
            {
                throw new ArgumentException(string.Format(Velsavo.Mbus.Resources.Mbus.MissingBytesToExtractString, nbrOfBytes));
            }

            string identifier = "";

            // A nbrOfBytes of zero makes nbrOfBytes - 1 wrap to uint.MaxValue, which
            // Convert.ToInt32 rejects with an OverflowException.
            for (int bx = Convert.ToInt32(nbrOfBytes - 1); bx >= 0; bx--)
            {
                identifier += ByteHelper.ByteToHexString(dataBytes[dataBytesOffset + bx], "", '0', 2);
            }

            return identifier;
        }

        /// <summary>
        /// Reads a little-endian 16-bit value and splits it into three 5-bit fields, adding 64 to
        /// each to give a letter. For example, bytes 43 04 form 0x0443, which splits into 1, 2 and
        /// 3 and so gives "ABC".
        /// </summary>
        public static string BytesToManufacturerCode(byte[] dataBytes, uint dataBytesOffset)
        {
            if (dataBytes == null || dataBytesOffset + 2 > dataBytes.Length)
            {
                throw new ArgumentException(string.Format(Velsavo.Mbus.Resources.Mbus.MissingBytesToExtractString, 2));
            }

            ushort manuCode = 0;
            manuCode += Convert.ToUInt16(dataBytes[dataBytesOffset]);
            // The shift promotes the byte to int before Convert.ToUInt16, so the high byte lands
            // in bits 8 to 15 without overflow.
            manuCode += Convert.ToUInt16(dataBytes[dataBytesOffset + 1] << 8);

            string manuString = "";

            switch (manuCode)
            {
                // An all-zero or all-ones word gives an empty string rather than "@@@" or "___".
                case 0:
                    break;
                case 0xffff:
                    break;
                default:
                    manuString = Convert.ToChar(((manuCode >> 10) & 0b0001_1111) + 64).ToString() + Convert.ToChar(((manuCode >> 5) & 0b0001_1111) + 64).ToString() + Convert.ToChar(((manuCode) & 0b0001_1111) + 64).ToString();
                    break;
            }

            return manuString;
        }

        /// <summary>
        /// Inverse of BytesToManufacturerCode: after trimming, each of the three characters minus
        /// 64 is packed into a 5-bit slot and the word is returned low byte first. "ABC" gives
        /// 1&lt;&lt;10 + 2&lt;&lt;5 + 3 = 1091 = 0x0443, returned as { 0x43, 0x04 }.
        /// </summary>
        public static byte[] ManufacturerCodeToBytes(string manufacturerCode)
        {
            if (string.IsNullOrEmpty(manufacturerCode) == true)
            {
                throw new ArgumentException(Velsavo.Mbus.Resources.Mbus.MissingStringToExtactBytes);
            }

            // Trimming happens before the length check, so " ABC " is accepted as "ABC".
            manufacturerCode = manufacturerCode.Trim();

            if (manufacturerCode.Length != 3)
            {
                throw new ArgumentException(Velsavo.Mbus.Resources.Mbus.InvalidManufacturerCodeLength);
            }

            int firstLetter = manufacturerCode[0] - 64;
            int secondLetter = manufacturerCode[1] - 64;
            int thirdLetter = manufacturerCode[2] - 64;

            int firstLetterBits = firstLetter << 10;
            int secondLetterBits = secondLetter << 5;
            int manuCode = firstLetterBits + secondLetterBits + thirdLetter;

            byte lsb = Convert.ToByte(manuCode & 0xff);
            byte msb = Convert.ToByte(manuCode >> 8);

            return new byte[] { lsb, msb };
        }

        /// <summary>
        /// Reads a 10-byte link header at bytesOffset: length byte, control field, manufacturer (2
        /// bytes), identification number (4 bytes), version and device type. Only the two helper
        /// calls check bounds; a shorter array fails with IndexOutOfRangeException on the direct
        /// reads.
        /// </summary>
        public static MbusLinkHeader DecodeLinkHeader(byte[] bytes, uint bytesOffset)
        {
            MbusLinkHeader header = new MbusLinkHeader();
            header.PacketLength = Convert.ToUInt32(bytes[bytesOffset]);
            header.ControlField = bytes[bytesOffset + 1];
            header.ManufacturerCode = BytesToManufacturerCode(bytes, bytesOffset + 2);
            header.IdentificationNumber = BytesToIdentificationNumber(bytes, bytesOffset + 4);
            header.Version = bytes[bytesOffset + 8];
            header.DeviceType = (MbusDeviceType)bytes[bytesOffset + 9];
            // Fixed at 10 because every field above has a fixed width.
            header.HeaderSize = 10;

            return header;
        }

        /// <summary>
        /// Builds a link header from the identity carried in a long transport header; the length
        /// and control field take the given values, or zero by default.
        /// </summary>
        public static MbusLinkHeader DecodeLinkHeader(MbusLongTransportHeader longTransportHeader, uint packetLength = 0, byte controlField = 0)
        {
            MbusLinkHeader header = new MbusLinkHeader();
            header.ManufacturerCode = longTransportHeader.ManufacturerCode;
            header.IdentificationNumber = longTransportHeader.IdentificationNumber;
            header.Version = longTransportHeader.Version;
            header.DeviceType = longTransportHeader.DeviceType;
            header.PacketLength = packetLength;
            header.ControlField = controlField;
            // Set to 10 as in the byte-decoded form, even though no link bytes were read here.
            header.HeaderSize = 10;

            return header;
        }

        /// <summary>
        /// Writes the same 10-byte layout that DecodeLinkHeader reads. Convert.ToByte throws
        /// OverflowException for a PacketLength above 255, and invalid manufacturer or
        /// identification text throws from the conversion helpers, so the call fails rather than
        /// returning a partial array.
        /// </summary>
        public static byte[] EncodeLinkHeader(MbusLinkHeader header)
        {
            MemoryStream ms = new MemoryStream();
            ms.WriteByte(Convert.ToByte(header.PacketLength));
            ms.WriteByte(header.ControlField);

            ms.Write(MbusHelper.ManufacturerCodeToBytes(header.ManufacturerCode), 0, 2);
            ms.Write(MbusHelper.IdentificationNumberToBytes(header.IdentificationNumber), 0, 4);
            ms.WriteByte(header.Version);
            ms.WriteByte(Convert.ToByte(header.DeviceType));
            return ms.ToArray();
        }

        /// <summary>
        /// The first byte selects the layout. Only FixedLongFormat and SndNK get an
        /// MbusLongTransportHeader; VariableLongFormat shares the long branch but gets a plain
        /// header. Unknown values return null, so the result must be checked before use. HeaderSize
        /// includes the NWK byte itself.
        /// </summary>
        public static MbusTransportHeader DecodeTransportHeader(byte[] bytes, uint bytesOffset)
        {
            MbusTransportHeader header = null;

            byte networkLayerProtocolByte = bytes[bytesOffset];

            if (networkLayerProtocolByte == (byte)MbusNWK.FixedLongFormat || networkLayerProtocolByte == (byte)MbusNWK.SndNK)
            {
                header = new MbusLongTransportHeader();
            }
            else
            {
                header = new MbusTransportHeader();
            }

            header.NWK = networkLayerProtocolByte;

            switch (networkLayerProtocolByte)
            {
                case (byte)MbusNWK.SndNK:
                case (byte)MbusNWK.FixedLongFormat:
                case (byte)MbusNWK.VariableLongFormat:
                    header.HeaderSize = 0;
                    // For a plain header the cast yields null and the 8 identity bytes are not
                    // read. That gives HeaderSize 5: NWK, access number, status and two
                    // configuration bytes.
                    MbusLongTransportHeader tpHeader = header as MbusLongTransportHeader;
                    if (tpHeader != null)
                    {
                        // In this header the identification number comes before the manufacturer
                        // code, the reverse of the link header order.
                        tpHeader.IdentificationNumber = BytesToIdentificationNumber(bytes, bytesOffset + 1);
                        tpHeader.ManufacturerCode = BytesToManufacturerCode(bytes, bytesOffset + 5);
                        tpHeader.Version = bytes[bytesOffset + 7];
                        tpHeader.DeviceType = (MbusDeviceType)bytes[bytesOffset + 8];
                        // Shifting the offset lets the access, status and configuration reads
                        // below use the same relative positions in both the long and short forms.
                        // A long header ends with HeaderSize 8 + 5 = 13.
                        bytesOffset += 8;
                        header.HeaderSize += 8;
                    }
                    header.AccessNumber = bytes[bytesOffset + 1];
                    header.Status = new MbusTransportStatus(bytes[bytesOffset + 2]);

                    ushort config = 0;
                    config += Convert.ToUInt16(bytes[bytesOffset + 3]);
                    // Configuration is little-endian: bytes 0x10 0x05 give 0x0510.
                    config += Convert.ToUInt16(bytes[bytesOffset + 4] << 8);

                    header.Configuration = config;
                    header.HeaderSize += 5;
                    break;
                case (byte)MbusNWK.CompactLongFormat:
                case (byte)MbusNWK.CompactLongFormatEncrypted:
                case (byte)MbusNWK.ExtendedLongFormat:
                case (byte)MbusNWK.ExtendedLongFormatEncrypted:
                    // These formats carry no configuration word here, so it is forced to zero.
                    // Status is read before the access number, the opposite order from the long
                    // forms.
                    header.Configuration = 0;
                    header.Status = new MbusTransportStatus(bytes[bytesOffset + 1]);
                    header.AccessNumber = bytes[bytesOffset + 2];

                    // Only the status and access bytes are decoded. For the encrypted and extended
                    // formats, HeaderSize also counts further bytes that this method does not
                    // interpret.
                    if (networkLayerProtocolByte == (byte)MbusNWK.CompactLongFormatEncrypted)
                    {
                        header.HeaderSize = 8;
                    }
                    else if (networkLayerProtocolByte == (byte)MbusNWK.CompactLongFormat)
                    {
                        header.HeaderSize = 3;
                    }
                    else if (networkLayerProtocolByte == (byte)MbusNWK.ExtendedLongFormat)
                    {
                        header.HeaderSize = 11;
                    }
                    else if (networkLayerProtocolByte == (byte)MbusNWK.ExtendedLongFormatEncrypted)
                    {
                        header.HeaderSize = 14;
                    }

                    break;
                default:
                    header = null;
                    break;
            }

            return header;
        }

        /// <summary>
        /// Writes the NWK byte followed by the fields in the same order DecodeTransportHeader reads
        /// them for that format. A long-form NWK with a plain header object writes only access,
        /// status and configuration, matching the 5-byte short form. Returns null for an unknown
        /// NWK.
        /// </summary>
        public static byte[] EncodeTransportHeader(MbusTransportHeader header)
        {
            MemoryStream ms = new MemoryStream();
            ms.WriteByte(header.NWK);

            switch (header.NWK)
            {
                case (byte)MbusNWK.SndNK:
                case (byte)MbusNWK.FixedLongFormat:
                case (byte)MbusNWK.VariableLongFormat:

                    MbusLongTransportHeader tpHeader = header as MbusLongTransportHeader;
                    if (tpHeader != null)
                    {
                        ms.Write(MbusHelper.IdentificationNumberToBytes(tpHeader.IdentificationNumber), 0, 4);
                        ms.Write(MbusHelper.ManufacturerCodeToBytes(tpHeader.ManufacturerCode), 0, 2);
                        ms.WriteByte(tpHeader.Version);
                        ms.WriteByte(Convert.ToByte(tpHeader.DeviceType));
                    }

                    ms.WriteByte(header.AccessNumber);
                    // A missing status is written as zero.
                    ms.WriteByte(Convert.ToByte(header.Status?.Value ?? 0));

                    byte[] bytes = ByteHelper.UnsignedShortToBytes(header.Configuration, true);
                    ms.Write(bytes, 0, bytes.Length);

                    break;
                // For these formats exactly three bytes are written: NWK, status and access
                // number.
                case (byte)MbusNWK.CompactLongFormat:
                case (byte)MbusNWK.CompactLongFormatEncrypted:
                case (byte)MbusNWK.ExtendedLongFormat:
                case (byte)MbusNWK.ExtendedLongFormatEncrypted:
                    ms.WriteByte(Convert.ToByte(header.Status?.Value ?? 0));
                    ms.WriteByte(header.AccessNumber);
                    break;
                default:
                    ms = null;
                    break;
            }

            if (ms == null)
            {
                return null;
            }

            return ms.ToArray();
        }

        /// <summary>
        /// Shorthand for the whole array. Unlike the three-argument overload, a null array throws
        /// here because data.Length is read first.
        /// </summary>
        public static byte CalculateChecksum(byte[] data)
        {
            return CalculateChecksum(data, 0, data.Length);
        }

        /// <summary>
        /// Sums the bytes into a byte, so the total wraps modulo 256 in C#'s default unchecked
        /// context: 0xF0 + 0x20 gives 0x10. A null array or a non-positive length yields 0.
        /// </summary>
        public static byte CalculateChecksum(byte[] data, int offset, int length)
        {
            byte checksum = 0;

            for (int ix = offset; ((data != null) && (ix < offset + length)); ix++)
            {
                checksum += data[ix];
            }

            return checksum;
        }

        /// <summary>
        /// Extracts the first complete frame from the receive buffer and returns its body (the L
        /// bytes after the four-byte start header), or null. The buffer is changed as a side
        /// effect. After a good frame it keeps only the bytes following the stop byte, and after a
        /// bad checksum or stop byte it is emptied. While the frame is still incomplete, it is left
        /// unchanged.
        /// </summary>
        public static byte[] DecodePacket(MemoryStream dataStream)
        {
            byte[] bytes = dataStream.ToArray();

            int ix = 0;

            for (ix = 0; ix < bytes.Length; ix++)
            {
                if (bytes[ix] == FRAME_START_BYTE)
                {
                    break;
                }
            }

            // Six bytes is the smallest span holding the start byte, two length bytes, a fourth
            // header byte, the checksum and the stop byte. With fewer, or with no start byte at
            // all, null is returned and the buffer is untouched.
            if (ix != bytes.Length && (bytes.Length - ix) >= 6)
            {
                byte len1 = bytes[ix + 1];
                byte len2 = bytes[ix + 2];

                int L = Convert.ToInt32(len1);

                // The two length bytes normally repeat each other. If they differ and the first is
                // 0xFF, the length is their sum (0xFF and 0x10 give 271); any other mismatch
                // empties the buffer and throws.
                if (len1 != len2)
                {
                    if (len1 == 0xff)
                    {
                        L = Convert.ToInt32(len1) + Convert.ToInt32(len2);
                    }
                    else
                    {
                        dataStream.SetLength(0);
                        throw new Exception("Unexpected lenght-byte header contents (different but not starting with 0xFF)");
                    }
                }

                // The body starts at ix + 4, the checksum follows it and the stop byte follows
                // that, so a frame needs ix + 6 + L bytes. With L = 3 and ix = 0, the body is
                // bytes 4 to 6, the checksum is at 7 and the stop byte at 8.
                int checksumIndex = ix + 4 + L;

                if (bytes.Length >= (ix + 6 + L))
                {
                    byte inputChecksum = bytes[checksumIndex];
                    // Only the body bytes are summed, not the header or length bytes.
                    byte calculatedChecksum = MbusHelper.CalculateChecksum(bytes, ix + 4, L);

                    if (bytes[checksumIndex + 1] == MbusHelper.FRAME_STOP_BYTE && inputChecksum == calculatedChecksum)
                    {
                        MemoryStream stream = new MemoryStream();

                        stream.Write(bytes, ix + 4, L);

                        dataStream.SetLength(0);

                        // Bytes after the stop byte are written back so the next call starts on
                        // them.
                        if (checksumIndex + 2 < bytes.Length)
                        {
                            dataStream.Write(bytes, checksumIndex + 2, bytes.Length - (checksumIndex + 2));
                        }

                        return stream.ToArray();
                    }
                    else
                    {
                        dataStream.SetLength(0);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the 16-byte IV: manufacturer code (2 bytes, low first), identification number (4
        /// bytes, reversed), version, device type, then the access number repeated in the last 8
        /// bytes. The identity comes from the long transport header when there is one, otherwise
        /// from the link header. The access number always comes from the transport header.
        /// </summary>
        internal static byte[] GenerateIV(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
        {
            byte[] bytes = new byte[16];

            string manuCode = linkHeader.ManufacturerCode;
            string identificationNumber = linkHeader.IdentificationNumber;
            byte version = linkHeader.Version;
            MbusDeviceType deviceType = linkHeader.DeviceType;

            byte accessNumber = transportHeader.AccessNumber;

            MbusLongTransportHeader longHeader = transportHeader as MbusLongTransportHeader;

            if (longHeader != null)
            {
                manuCode = longHeader.ManufacturerCode;
                identificationNumber = longHeader.IdentificationNumber;
                version = longHeader.Version;
                deviceType = longHeader.DeviceType;
            }

            byte[] manuCodeBytes = ManufacturerCodeToBytes(manuCode);

            bytes[0] = manuCodeBytes[0];
            bytes[1] = manuCodeBytes[1];

            Array.Copy(IdentificationNumberToBytes(identificationNumber), 0, bytes, 2, 4);

            bytes[6] = version;
            bytes[7] = (byte)deviceType;

            for (int ix = 8; ix < bytes.Length; ix++)
            {
                bytes[ix] = accessNumber;
            }

            // Logs the IV at Info level on every call.
            Logger.Info("Generated IV: " + ByteHelper.BytesToHexString(bytes, 0, "", ""));

            return bytes;
        }

        /// <summary>
        /// Decrypts only the first NbrOfEncryptedBlocks * 16 bytes of dataBytes, using Rijndael
        /// with its default 128-bit block (AES) in CBC mode without padding. The transport header's
        /// block count must therefore be set before calling, and bytes after the encrypted blocks
        /// are not part of the result. A block count of zero gives an empty array. A dataBytes
        /// shorter than the count implies makes Array.Copy throw.
        /// </summary>
        public static byte[] DecryptData(byte[] dataBytes, byte[] keyBytes, MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
        {
            byte[] ivBytes = GenerateIV(linkHeader, transportHeader);

            int nbrOfCryptoBytes = Convert.ToInt32(transportHeader.NbrOfEncryptedBlocks) * 16;

            byte[] cryptoBytes = new byte[nbrOfCryptoBytes];

            Array.Copy(dataBytes, 0, cryptoBytes, 0, nbrOfCryptoBytes);

            using (RijndaelManaged rm = new RijndaelManaged())
            {
                rm.Key = keyBytes;
                rm.IV = ivBytes;
                // With PaddingMode.None the output has exactly as many bytes as the input, so any
                // filler bytes added before encryption remain in the result.
                rm.Padding = PaddingMode.None;
                rm.Mode = CipherMode.CBC;

                using (var ms = new MemoryStream())
                {
                    using (var decryptor = rm.CreateDecryptor())
                    using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Write))
                    {
                        cs.Write(cryptoBytes, 0, cryptoBytes.Length);
                        cs.FlushFinalBlock();

                        return ms.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Rounds the payload up to whole 16-byte blocks and fills the gap with 0x2F. It encrypts
        /// with the same IV rule and cipher settings as DecryptData and writes the block count both
        /// to the out parameter and to transportHeader. A 20-byte payload becomes 2 blocks: 32
        /// bytes, 12 of them filler.
        /// </summary>
        internal static byte[] EncryptData(byte[] dataBytes, byte[] keyBytes, MbusLinkHeader linkHeader, MbusTransportHeader transportHeader, out int nbrOfEncryptedBlocks)
        {
            byte[] ivBytes = GenerateIV(linkHeader, transportHeader);

            nbrOfEncryptedBlocks = dataBytes.Length / 16;
            if ((dataBytes.Length % 16) > 0)
            {
                nbrOfEncryptedBlocks++;
            }

            // Empty input gives zero blocks and an empty result.
            byte[] paddedBytes = new byte[nbrOfEncryptedBlocks * 16];

            Array.Copy(dataBytes, 0, paddedBytes, 0, dataBytes.Length);

            for (int ix = dataBytes.Length; ix < paddedBytes.Length; ix++)
            {
                // 0x2F is also one of the bytes at which ExtractAllDataRecords stops, so the
                // filler ends record parsing after decryption.
                paddedBytes[ix] = 0x2f;
            }

            byte[] encryptedBytes = null;

            using (RijndaelManaged rm = new RijndaelManaged())
            {
                rm.Key = keyBytes;
                rm.IV = ivBytes;
                rm.Padding = PaddingMode.None;
                rm.Mode = CipherMode.CBC;

                using (var ms = new MemoryStream())
                {
                    using (var encryptor = rm.CreateEncryptor())
                    using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        cs.Write(paddedBytes, 0, paddedBytes.Length);
                        cs.FlushFinalBlock();

                        encryptedBytes = ms.ToArray();
                    }
                }
            }

            // Convert.ToByte throws OverflowException above 255 blocks, that is, for payloads over
            // 4080 bytes. This happens after encryption, so the out value is already set.
            transportHeader.NbrOfEncryptedBlocks = Convert.ToByte(nbrOfEncryptedBlocks);

            return encryptedBytes;
        }

        /// <summary>
        /// The answer depends only on transportHeader.Mode: any non-zero mode counts as encrypted.
        /// </summary>
        public static bool IsPayloadEncrypted(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
        {
            if (transportHeader.Mode != 0)
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Parses consecutive data records from offset to the end of the array. It stops early at a
        /// 0x2F or 0x0F byte found where a record would begin, or at the first record that throws,
        /// keeping what was parsed so far. Returns null, not an empty collection, when nothing was
        /// parsed.
        /// </summary>
        public static MbusDatarecordCollection ExtractAllDataRecords(byte[] dataBytes, int offset = 0)
        {
            int dataBytesIndex = offset;

            MbusDatarecordCollection datarecords = new MbusDatarecordCollection();

            while (dataBytesIndex < dataBytes.Length)
            {
                // These markers are checked only at record boundaries; the same values inside a
                // record's data are consumed by CreateDataRecord and do not end the loop.
                if (dataBytes[dataBytesIndex] == 0x2f || 
                    dataBytes[dataBytesIndex] == 0x0f)
                {
                    break;
                }

                AbstractMbusBaseDatarecord datarecord = null;
                try
                {
                    int size = CreateDataRecord(dataBytes, dataBytesIndex, out datarecord);
                    if (size > 0 && datarecord != null)
                    {
                        datarecords.Add(datarecord);
                        dataBytesIndex += size;
                    }
                }
                catch (Exception ex)
                {
                    // A malformed record, such as an ASCII VIB whose length runs past the end of
                    // the array, is logged and ends parsing instead of failing the whole call.
                    Logger.Warn("Failed creating data record", ex);
                    break;
                }
            }

            if (datarecords.Count > 0)
            {
                return datarecords;
            }

            return null;
        }

        /// <summary>
        /// Reads one record at offset (DIB bytes, VIB bytes, then the data field) and returns how
        /// many bytes it consumed. The record type comes from Mappings; an unmatched pair falls
        /// back to UnknownMbusBaseDatarecord holding the raw data bytes.
        /// </summary>
        private static int CreateDataRecord(byte[] dataBytes, int offset, out AbstractMbusBaseDatarecord datarecord)
        {
            int dataBytesIndex = offset;

            List<byte> dibBytes = new List<byte>();

            if (dataBytesIndex < dataBytes.Length)
            {
                byte value = 0;

                // DIB bytes continue while the extension bit 0x80 is set. For example, 0x84 0x10
                // 0x05 reads as the two-byte DIB 84 10, leaving 05 as the first VIB byte.
                do
                {
                    value = dataBytes[dataBytesIndex];
                    dibBytes.Add(value);
                    dataBytesIndex++;
                }
                while (((value & 0x80) == 0x80) && (dataBytesIndex < dataBytes.Length));
            }

            List<byte> vibBytes = new List<byte>();

            while (dataBytesIndex < dataBytes.Length)
            {
                byte value = dataBytes[dataBytesIndex++];
                vibBytes.Add(value);

                // A VIB byte whose low 7 bits equal the ASCII code is followed by a length byte
                // and that many characters. All length + 1 bytes are added to the VIB, so a length
                // of 3 adds 4 bytes. These reads are not bounds-checked, so a short array throws
                // IndexOutOfRangeException.
                if (Convert.ToByte(value & 0x7f) == (byte)VifFbTypeEnum.ASCII)
                {
                    byte asciiLength = dataBytes[dataBytesIndex];
                    for (int asciiIx = 0; asciiIx < asciiLength + 1; asciiIx++)
                    {
                        vibBytes.Add(dataBytes[dataBytesIndex++]);
                    }
                }

                // A clear extension bit ends the VIB. The check runs after the ASCII text is
                // appended, so the ASCII byte's own extension bit decides whether more VIB bytes
                // follow.
                if (Convert.ToByte(value & 0x80) != 0x80)
                {
                    break;
                }
            }

            // A record with no DIB or no VIB throws; ExtractAllDataRecords catches this and stops
            // parsing.
            if (dibBytes?.Count == 0)
            {
                throw new Exception(Velsavo.Mbus.Resources.Mbus.MissingDataRecordDib);
            }
            if (vibBytes?.Count == 0)
            {
                throw new Exception(Velsavo.Mbus.Resources.Mbus.MissingDataRecordVib);
            }

            Dib dib = new Dib(dibBytes.ToArray());
            Vib vib = new Vib(vibBytes.ToArray());

            datarecord = Mappings.FindMatchingDatarecord(dib, vib);
                
            if (datarecord != null)
            {
                datarecord.Dib = dib;
                datarecord.Vib = vib;
                
                // ProcessData reads the data field starting right after the VIB and reports how
                // many bytes it used.
                int processedBytes = datarecord.ProcessData(dataBytes, dataBytesIndex);
                
                dataBytesIndex += processedBytes;
            }
            else
            {
                Logger.Warn("Opps -- unsupported datarecord found (DIB: " + dib + ", VIB: " + vib + "), try to extract it anyways...");

                // For unknown records the DIB alone decides the data length. It is clamped to what
                // remains, so a record claiming 8 bytes with 5 left takes 5.
                int dataSize = dib.GetDataFieldLength(dataBytes, dataBytesIndex);

                int remainingBytes = dataBytes.Length - dataBytesIndex;
                if (dataSize > remainingBytes)
                {
                    Logger.Warn("Unsupported DR data field exceeds available bytes. Expected " + dataSize + " bytes, but only " + remainingBytes + " bytes remain.");
                    dataSize = remainingBytes;
                }

                byte[] bytes = null;
                // A zero-length field leaves bytes null, so the unknown record then holds null
                // rather than an empty array.
                if (dataSize > 0)
                {
                    bytes = new byte[dataSize];
                    Array.Copy(dataBytes, dataBytesIndex, bytes, 0, dataSize);
                    dataBytesIndex += dataSize;
                }

                datarecord = new UnknownMbusBaseDatarecord(bytes);
                datarecord.Dib = dib;
                datarecord.Vib = vib;
            }

            // Total bytes consumed across DIB, VIB and data, which ExtractAllDataRecords adds to
            // its index.
            return (dataBytesIndex - offset);
        }
    }
}
