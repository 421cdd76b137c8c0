/*
 * Splits a transport status byte into bit fields: bits 0-1 application error, bit 2 power low, bit
 * 3 permanent error, bit 4 temporary error and bits 5-7 manufacturer status. For example, 0x25
 * reads as Busy, power low and manufacturer status 1.
 */
using System;
using Velsavo.Helpers;

namespace Velsavo.Mbus.Models
{
    public class MbusTransportStatus
    {
        public byte Value { get; private set; }

        public MbusTransportStatus(Byte value)
        {
            this.Value = value;
        }

        public StatusApplicationError ApplicationError
        {
            get { return (StatusApplicationError) Convert.ToByte(Value & 3);}
        }

        public Boolean PowerLow
        {
            get { return Convert.ToByte(Value & 4) == 4;}
        }

        public Boolean PermanentError
        {
            get { return Convert.ToByte(Value & 8) == 8; }
        }

        public Boolean TemporaryError
        {
            get { return Convert.ToByte(Value & 16) == 16; }
        }

        public Byte ManufacturerSpecificStatus
        {
            // Top three bits moved down to 0-7, so 0xE0 gives 7.
            get { return Convert.ToByte((Value & 224) >> 5); }
        }

        public override String ToString()
        {
            // The binary text gets a trailing b.
            return ByteHelper.ByteToBinaryString(this.Value) + "b";
        }
        
        public enum StatusApplicationError:byte
        {
            NoError=0,
            Busy=1,
            AnyError=2,
            AbnormalCondition=3
        }
    }
}
