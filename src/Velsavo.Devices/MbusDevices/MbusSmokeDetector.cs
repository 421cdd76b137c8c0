/*
 * Models a smoke detector with a 16-bit status bitmask. It offers a test for a status flag and a
 * readable summary of some of the flags. Validate records the mask in hex and always passes.
 */
using Velsavo.Mbus.Models;
using System;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusSmokeDetector : MbusDeviceBase
    {
        public UInt16 StatusBitmask { get; set; }

        public MbusSmokeDetector(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
            : base(linkHeader, transportHeader)
        {
        }

        /// <summary>
        /// True if any bit of the given value is set, so a combined value matches on any one of its
        /// flags.
        /// </summary>
        public bool HasStatus(MbusSmokeDetectorStatus status)
        {
            return (this.StatusBitmask & (ushort)status) != 0;
        }

        /// <summary>
        /// Builds a ' | '-separated text of the low battery, alarm and manual test bits, in that
        /// order. For example, 0x0E gives LOW BATTERY | ALARM | MANUAL TEST. A zero mask gives
        /// NONE, while a mask holding only other bits, such as 0x10, gives an empty string.
        /// </summary>
        public string GenerateStatusString()
        {
            var str = "";
            if (this.StatusBitmask == 0)
            {
                str += "NONE";
            }
            else
            {
                if ((this.StatusBitmask & (UInt16)MbusSmokeDetectorStatus.LowBattery) != 0)
                {
                    // The separator is added only once some text exists, so the first flag gets
                    // none.
                    if (str.Length > 0)
                    {
                        str += " | ";
                    }
                    str += "LOW BATTERY";

                }
                if ((this.StatusBitmask & (UInt16)MbusSmokeDetectorStatus.Alarm) != 0)
                {
                    if (str.Length > 0)
                    {
                        str += " | ";
                    }
                    str += "ALARM";
                }
                if ((this.StatusBitmask & (UInt16)MbusSmokeDetectorStatus.ManualTest) != 0)
                {
                    if (str.Length > 0)
                    {
                        str += " | ";
                    }
                    str += "MANUAL TEST";
                }
            }
            return str;
        }

        public override bool Validate()
        {
            AddHexTestResult("Status mask", StatusBitmask);
            return true;
        }
    }
}
