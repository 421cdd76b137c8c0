/*
 * Models a door or window monitor with an internal magnet and an external cable input. The caller
 * sets DigitalInputValue, and its setter derives AlarmStatus by keeping only the alarm bits.
 * Validate records the flags and opening counters, then requires all alarm bits, no low-battery
 * flag, and at least one opening on each input. It logs only the first unmet condition.
 */
using Velsavo.Mbus.Models;
using System;
using System.Linq;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusDoorWindowMonitoringDevice : MbusDeviceBase
    {
        /// <summary>
        /// All is the OR of the three alarm bits (0x0004 | 0x0040 | 0x0080 = 0x00C4), so
        /// HasStatus(All) needs every one of them set.
        /// </summary>
        public enum AlarmStatusType : ushort
        {
            OneOrBothAlarmsTriggered = 0x0004,
            InternalMagnet = 0x0040,
            ExternalCable = 0x0080,
            All = 0x00C4
        }

        public enum ErrorFlagType : ushort
        {
            Sabotage = 0x0001,
            LowBattery = 0x0002
        }

        ushort _DigitalInputValue;

        public ushort AlarmStatus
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
                // AlarmStatus has a private setter and is refreshed only here, so it always
                // matches the last DigitalInputValue. For example, 0x01C5 masked with 0x00C4 gives
                // 0x00C4. The result cannot exceed 0x00C4, so the conversion to ushort never
                // overflows.
                AlarmStatus = Convert.ToUInt16(_DigitalInputValue & (ushort)AlarmStatusType.All);
            }
        }

        public ushort ErrorFlags
        {
            get;
            set;
        }

        public ulong TotalNbrOfOpeningsWithInternalMagnet
        {
            get;
            set;
        }
        public ulong TotalNbrOfOpeningsWithExternalCable
        {
            get;
            set;
        }

        public MbusDoorWindowMonitoringDevice(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
            : base(linkHeader, transportHeader)
        {
        }

        /// <summary>
        /// The counters and flags are recorded first, so they are reported even when the device
        /// fails. A sabotage flag is shown in the hex value but does not cause a failure, because
        /// only the low-battery bit is tested.
        /// </summary>
        public override bool Validate()
        {
            AddHexTestResult("Error flags", ErrorFlags);
            AddHexTestResult("Alarm status", AlarmStatus);
            AddQuantityTestResult("Openings with internal magnet", TotalNbrOfOpeningsWithInternalMagnet);
            AddQuantityTestResult("Openings with external cable", TotalNbrOfOpeningsWithExternalCable);

            bool overallSuccess = false;

            if (!HasStatus(MbusDoorWindowMonitoringDevice.AlarmStatusType.All))
            {
                AddLog(string.Format("Alarm status flag missing. Measured status: 0x{0:X4}, expected mask: 0x{1:X4}", AlarmStatus, (ushort)MbusDoorWindowMonitoringDevice.AlarmStatusType.All));
            }
            else if (HasAnyErrorFlag(MbusDoorWindowMonitoringDevice.ErrorFlagType.LowBattery))
            {
                AddLog(string.Format("Low battery error flag detected. Error flags: 0x{0:X4}, unexpected mask: 0x{1:X4}", ErrorFlags, (ushort)MbusDoorWindowMonitoringDevice.ErrorFlagType.LowBattery));
            }
            else if (TotalNbrOfOpeningsWithInternalMagnet == 0)
            {
                AddLog(string.Format("No internal magnet openings detected. Measured: {0}, expected: > 0", TotalNbrOfOpeningsWithInternalMagnet));
            }
            else if (TotalNbrOfOpeningsWithExternalCable == 0)
            {
                AddLog(string.Format("No external cable openings detected. Measured: {0}, expected: > 0", TotalNbrOfOpeningsWithExternalCable));
            }
            else
            {
                overallSuccess = true;
            }
            return overallSuccess;
        }

        /// <summary>
        /// Every bit of the given status must be set: an AlarmStatus of 0x0044 fails for All,
        /// because bit 0x0080 is missing.
        /// </summary>
        public bool HasStatus(MbusDoorWindowMonitoringDevice.AlarmStatusType status)
        {
            return ((AlarmStatus & (ushort)status) == (ushort)status);
        }

        /// <summary>
        /// Unlike HasStatus, one matching bit is enough here.
        /// </summary>
        public bool HasAnyErrorFlag(MbusDoorWindowMonitoringDevice.ErrorFlagType flag)
        {
            return ((ErrorFlags & (ushort)flag) != 0);
        }
    }
}
