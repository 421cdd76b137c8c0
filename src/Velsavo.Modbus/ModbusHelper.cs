/*
 * Converts Modbus read requests between ModbusRequest objects and raw frames. A frame is a slave
 * address byte, a function code byte, a big-endian start address and a big-endian quantity,
 * optionally followed by a two-byte CRC. DecodeRequest parses from an offset into the caller's
 * buffer, and EncodeRequest builds a new array. Both accept only function codes 1 to 4 and apply
 * the same quantity ranges, so a frame encoded with its CRC decodes back to an equal request.
 */
using System;
using System.IO;
using Velsavo.Helpers;
using Velsavo.Modbus.Models;
using log4net;

namespace Velsavo.Modbus
{
    public static class ModbusHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ModbusHelper));

        /// <summary>
        /// Needs at least six bytes after bytesOffset, and bytes beyond the request and its CRC are
        /// ignored. For example, an 8-byte buffer at offset 0 holds 6 request bytes followed by the
        /// CRC at index 6.
        /// </summary>
        public static ModbusRequest DecodeRequest(byte[] bytes, uint bytesOffset, bool validateCrc)
        {
            var request = new ModbusRequest();

            // Because bytes.Length is int and bytesOffset is uint, the difference is computed as
            // long, so an offset past the end gives a negative value that also throws here.
            if (bytes.Length - bytesOffset < 6)
                throw new Exception("Modbus packet too small!");

            uint modbusPacketLength = 0;

            request.SlaveAddress = bytes[bytesOffset];
            request.FunctionCode = EnumHelper.ParseEnum(bytes[bytesOffset + 1], ModbusFunctionCode.Unknown);
            modbusPacketLength += 2;

            // Any code other than 1 to 4, including Unknown, reaches the default branch and
            // throws.
            switch (request.FunctionCode)
            {
                case ModbusFunctionCode.ReadCoilStatus:
                case ModbusFunctionCode.ReadInputStatus:
                    request.StartAddress = ByteHelper.BytesToUnsignedShort(bytes, bytesOffset + 2, false);
                    request.Quantity = ByteHelper.BytesToUnsignedShort(bytes, bytesOffset + 4, false);
                    modbusPacketLength += 4;

                    // These caps match the Modbus limits of 2000 bits per coil or input read and
                    // 125 registers per register read.
                    if (request.Quantity == 0 || request.Quantity > 2000)
                        throw new Exception("Invalid quantity for FC1/FC2 (1..2000)");
                    break;

                case ModbusFunctionCode.ReadHoldingRegisters:
                case ModbusFunctionCode.ReadInputRegisters:
                    request.StartAddress = ByteHelper.BytesToUnsignedShort(bytes, bytesOffset + 2, false);
                    request.Quantity = ByteHelper.BytesToUnsignedShort(bytes, bytesOffset + 4, false);
                    modbusPacketLength += 4;

                    if (request.Quantity == 0 || request.Quantity > 125)
                        throw new Exception("Invalid quantity for FC3/FC4 (1..125)");
                    break;

                default:
                    throw new Exception("Unsupported function code");
            }

            if (validateCrc)
            {
                // The CRC covers only the parsed request bytes and must occupy the next two bytes.
                // It is read with the opposite byte-order flag from the data fields, since Modbus
                // sends the CRC low byte first.
                if (Convert.ToUInt32(bytes.Length) - bytesOffset - modbusPacketLength >= 2)
                {
                    var crcReceived = ByteHelper.BytesToUnsignedShort(bytes, bytesOffset + modbusPacketLength, true);
                    var crcCalculated = CrcHelper.Calc(CrcHelper.Algorithm.Modbus, bytes, bytesOffset, modbusPacketLength);
                    if (crcReceived != crcCalculated)
                        throw new Exception("CRC missmatch in Modbus packet!");
                }
                else
                    throw new Exception("Missing CRC bytes in Modbus packet!");
            }

            return request;
        }

        public static byte[] EncodeRequest(ModbusRequest request, bool appendCrc)
        {
            var ms = new MemoryStream();

            ms.WriteByte(request.SlaveAddress);
            ms.WriteByte((byte)request.FunctionCode);

            switch (request.FunctionCode)
            {
                case ModbusFunctionCode.ReadCoilStatus:
                case ModbusFunctionCode.ReadInputStatus:
                    // The quantity is checked before anything is written, but the slave address is
                    // not; address 0 is written as given.
                    if (request.Quantity == 0 || request.Quantity > 2000)
                        throw new Exception("Invalid quantity for FC1/FC2 (1..2000)");

                    ms.Write(ByteHelper.UnsignedShortToBytes(request.StartAddress, false), 0, 2);
                    ms.Write(ByteHelper.UnsignedShortToBytes(request.Quantity, false), 0, 2);
                    break;

                case ModbusFunctionCode.ReadHoldingRegisters:
                case ModbusFunctionCode.ReadInputRegisters:
                    if (request.Quantity == 0 || request.Quantity > 125)
                        throw new Exception("Invalid quantity for FC3/FC4 (1..125)");

                    ms.Write(ByteHelper.UnsignedShortToBytes(request.StartAddress, false), 0, 2);
                    ms.Write(ByteHelper.UnsignedShortToBytes(request.Quantity, false), 0, 2);
                    break;

                default:
                    throw new Exception("Unsupported function code!");
            }

            // The CRC is computed over the six bytes written so far, which yields an 8-byte frame.
            if (appendCrc)
            {
                var crcCalculated = CrcHelper.Calc(CrcHelper.Algorithm.Modbus, ms.ToArray());
                ms.Write(ByteHelper.UnsignedShortToBytes(crcCalculated, true), 0, 2);
            }

            return ms.ToArray();
        }

    }
}
