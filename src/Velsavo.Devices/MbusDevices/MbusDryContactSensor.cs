/*
 * Models a dry contact sensor with two inputs. The caller sets DigitalInputValue, and its setter
 * keeps only the input-status bits in DryContactInputStatus. Validate passes when all status bits
 * are present and the low-battery error flag is clear.
 */
using Velsavo.Mbus.Models;
using System;
using System.Linq;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusDryContactSensor : MbusDeviceBase
    {
        public enum DryContactInputStatusType : ushort
        {
            OneOrBothInputsOpenOrClosed = 0x0004,
            DryContactInput1OpenOrClosed = 0x0040,
            DryContactInput2OpenOrClosed = 0x0080,
            All = 0x00C4
        }

        public enum ErrorFlagType : ushort
        {
            Sabotage = 0x0001,
            LowBattery = 0x0002
        }

        ushort _DigitalInputValue;

        public ushort DryContactInputStatus
        {
            get;
            private set;
        }

        public ushort DigitalInputValue
        {
            get
            {
                return _DigitalInputValue;
            }
            set
            {
                _DigitalInputValue = value;
                // Masking with 0x00C4 drops every other bit. For example, 0x00FF becomes 0x00C4,
                // and 0x0040 stays 0x0040, which then fails the All check.
                DryContactInputStatus = Convert.ToUInt16(_DigitalInputValue & (ushort)DryContactInputStatusType.All);
            }
        }

        public ushort ErrorFlags
        {
            get;
            set;
        }

        public MbusDryContactSensor(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
            : base(linkHeader, transportHeader)
        {
        }

        /// <summary>
        /// The status check runs before the battery check, so a device with both problems logs only
        /// the missing status bits. The sabotage bit has no effect on the result.
        /// </summary>
        public override bool Validate()
        {
            AddHexTestResult("Error flags", ErrorFlags);
            AddHexTestResult("Dry contact input status", DryContactInputStatus);

            bool overallSuccess = false;

            if (!HasStatus(MbusDryContactSensor.DryContactInputStatusType.All))
            {
                AddLog(string.Format("Dry contact input status flag missing. Measured status: 0x{0:X4}, expected mask: 0x{1:X4}", DryContactInputStatus, (ushort)MbusDryContactSensor.DryContactInputStatusType.All));
            }
            else if (HasAnyErrorFlag(MbusDryContactSensor.ErrorFlagType.LowBattery))
            {
                AddLog(string.Format("Low battery error flag detected. Error flags: 0x{0:X4}, unexpected mask: 0x{1:X4}", ErrorFlags, (ushort)MbusDryContactSensor.ErrorFlagType.LowBattery));
            }
            else
            {
                overallSuccess = true;
            }
            return overallSuccess;
        }

        /// <summary>
        /// Requires every bit of the given status to be set. HasAnyErrorFlag below needs only one
        /// of the flag's bits.
        /// </summary>
        public bool HasStatus(MbusDryContactSensor.DryContactInputStatusType status)
        {
            return ((DryContactInputStatus & (ushort)status) == (ushort)status);
        }

        public bool HasAnyErrorFlag(MbusDryContactSensor.ErrorFlagType flag)
        {
            return ((ErrorFlags & (ushort)flag) != 0);
        }
    }
}
