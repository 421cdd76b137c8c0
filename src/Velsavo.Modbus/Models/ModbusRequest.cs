/*
 * Holds one Modbus read request, compared by value over its four fields.
 */
using System;

namespace Velsavo.Modbus.Models
{
    public class ModbusRequest : IEquatable<ModbusRequest>
    {
        public byte SlaveAddress { get; set; }
        public ModbusFunctionCode FunctionCode { get; set; }

        public ushort StartAddress { get; set; }
        public ushort Quantity { get; set; }

        /// <summary>
        /// Quantity defaults to zero, which EncodeRequest rejects, so it must be set before
        /// encoding.
        /// </summary>
        public ModbusRequest()
        {
            SlaveAddress = 0x00;
            FunctionCode = ModbusFunctionCode.ReadHoldingRegisters;
            StartAddress = 0x0000;
            Quantity = 0x0000;
        }

        /// <summary>
        /// Address, start and quantity are printed in hexadecimal, so a quantity of 16 appears as
        /// 0010.
        /// </summary>
        public override string ToString()
        {
            return "Modbus request; Slave address: " + SlaveAddress.ToString("X2") +
                            ", FunctionCode: " + FunctionCode.ToString() +
                            ", RegisterStart: " + StartAddress.ToString("X4") +
                            ", NbrOfRegistersToRead: " + Quantity.ToString("X4");
        }

        /// <summary>
        /// Only the address and function code are checked, not the quantity. Address 0, the Modbus
        /// broadcast address, counts as invalid.
        /// </summary>
        public bool IsValid()
        {
            if (SlaveAddress == 0x00 || FunctionCode == ModbusFunctionCode.Unknown)
                return false;

            return true;
        }

        /// <summary>
        /// A null argument returns false; otherwise all four fields must match.
        /// </summary>
        public bool Equals(ModbusRequest other)
        {
            return other != null &&
                   SlaveAddress == other.SlaveAddress &&
                   FunctionCode == other.FunctionCode &&
                   StartAddress == other.StartAddress &&
                   Quantity == other.Quantity;
        }
    }
}
