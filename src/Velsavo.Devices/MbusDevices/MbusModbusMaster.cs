/*
 * Holds the decoded status of a Modbus master device that is built from M-Bus link and transport
 * headers. The device carries message counters, response and slot masks, a battery level and an
 * SVN version. Validate records the battery level and SVN version as test results and fails if
 * either is missing. HasAnyErrorFlag tests the error flags against a given flag.
 */
using Velsavo.Mbus.Models;
using System;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusModbusMaster : MbusDeviceBase
    {
        public byte[] ReceivedPacketFromSlave { get; set; }

        public byte? SlaveAddress { get; set; } = 0;
        public byte? Index { get; set; } = 0;
        public ushort? StartRegister { get; set; } = 0;

        public ushort? ErrorFlags { get; set; } = 0;
        public uint? TotalNbrOfMessagesTransmitted { get; set; } = 0;
        public uint? TotalNbrOfMessagesReceived { get; set; } = 0;
        public ushort? NbrOfDevicesWithoutResponse { get; set; } = 0;
        public ulong? PacketIndexesWithoutResponseLastMask { get; set; } = 0;
        public ulong? PacketIndexesWithoutResponseEverMask { get; set; } = 0;
        public ushort? NbrOfUsedMessageSlots { get; set; } = 0;
        public ulong? UsedMessageSlotIndexesMask { get; set; } = 0;
        /// <summary>
        /// These nullable properties start at zero rather than null, so Validate's missing checks
        /// trigger only if a decoder sets them to null.
        /// </summary>
        public ushort? BatteryLevel { get; set; } = 0;
        public ushort? SvnVersion { get; set; } = 0;

        public enum ErrorFlagType : ushort
        {
            Timeout = 0x01
        }

        public MbusModbusMaster(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
            : base(linkHeader, transportHeader)
        {
        }

        /// <summary>
        /// Results are recorded for whichever values are present before the missing checks run, so
        /// a failing device still reports what it had. Battery is checked first, so with both
        /// values missing only the battery line is logged.
        /// </summary>
        public override bool Validate()
        {
            if (this.BatteryLevel != null)
            {
                this.AddVoltageTestResult((int)this.BatteryLevel);
            }
            if (this.SvnVersion != null)
            {
                this.AddSvnVersionTestResult((ushort)this.SvnVersion);
            }

            if (this.BatteryLevel == null)
            {
                this.AddLog($"Battery level is missing");
                return false;
            }
            if (this.SvnVersion == null)
            {
                this.AddLog($"SVN version is missing");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Masks ErrorFlags with the given bits and returns true if any bit is set. For example,
        /// flags 0x03 masked with Timeout 0x01 give 0x01, so the result is true.
        /// </summary>
        public bool HasAnyErrorFlag(ErrorFlagType flag)
        {
            return (this.ErrorFlags & (ushort)flag) != 0;
        }
    }
}
