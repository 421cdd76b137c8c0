/*
 * Models an M-Bus master and validates its bus state. Most readings are nullable ushort properties
 * that start at 0, so a value the caller never sets counts as 0, not as missing. UsedBusCurrent
 * and ReleaseVersion start as null. Validate records whichever optional values are present. It
 * then walks an ordered chain of checks: bus current, overload flag, overloads in the last 24
 * hours, the meter-count reference and its match, and version info. It logs the first failure and
 * returns false, or returns true when all checks pass.
 */
using Velsavo.Mbus.Models;
using System;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusMaster : MbusDeviceBase
    {
        /// <summary>
        /// All and BusOverloadDetected share the value 0x08, so testing either one checks the same
        /// bit.
        /// </summary>
        public enum ErrorFlagType : byte
        {
            BusOverloadDetected = 0x08,
            All = 0x08
        }

        public double? UsedBusCurrent
        {
            get;
            set;
        }
        /// <summary>
        /// The expected value for MaxSupportedMeters. It starts at 0, so unless the caller sets it,
        /// MaxSupportedMeters must also be 0 to pass. Setting it to null makes Validate fail with a
        /// missing-reference message.
        /// </summary>
        public ushort? ValidationReferenceSupportedMeters
        {
            get;
            set;
        } = 0;
        public byte? ErrorFlags
        {
            get;
            set;
        } = 0;
        public ushort? NbrOfOverloadsLast24h
        {
            get;
            set;
        } = 0;
        public ushort? MaxSupportedMeters
        {
            get;
            set;
        } = 0;
        public ushort? NbrOfMetersFoundOnBus
        {
            get;
            set;
        } = 0;
        public ushort? NbrOfMetersWithoutResponseOnLastRequest
        {
            get;
            set;
        } = 0;
        public ushort? PowerToDevice
        {
            get;
            set;
        } = 0;
        public ushort? MinutesUntilNewBusScan
        {
            get;
            set;
        } = 0;
        public ushort? SvnVersion
        {
            get;
            set;
        } = 0;
        public string ReleaseVersion
        {
            get;
            set;
        }

        public MbusMaster(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
            : base(linkHeader, transportHeader)
        {
        }

        /// <summary>
        /// The lower bound is exclusive and the upper bound inclusive. With bounds (0, 4.5), a
        /// current of 0 fails, 4.5 passes and 4.51 fails. A null current returns false.
        /// </summary>
        public bool IsUsedBusCurrentInRange(double lowerBound, double upperBound)
        {
            bool isInRange = false;
            if (this.UsedBusCurrent != null)
            {
                if (this.UsedBusCurrent > lowerBound && this.UsedBusCurrent <= upperBound)
                {
                    isInRange = true;
                }
            }
            return isInRange;
        }
        /// <summary>
        /// A null count is treated as valid. Any non-null count other than 0 fails, so the log in
        /// Validate can safely read .Value.
        /// </summary>
        public bool IsNbrOfOverloadsLast24hValid()
        {
            bool isValid = false;
            if (this.NbrOfOverloadsLast24h != null)
            {
                if (this.NbrOfOverloadsLast24h == 0)
                {
                    isValid = true;
                }
            }
            else
            {
                isValid = true;
            }
            return isValid;
        }
        /// <summary>
        /// Fails when MaxSupportedMeters is null. A non-null value must equal the reference
        /// exactly: with the default reference of 0, a reported 250 fails.
        /// </summary>
        public bool IsMaxSupportedMetersValid()
        {
            bool isValid = false;
            if (this.MaxSupportedMeters != null)
            {
                if (this.MaxSupportedMeters == this.ValidationReferenceSupportedMeters)
                {
                    isValid = true;
                }
            }
            return isValid;
        }
        public bool IsNbrOfMetersFoundOnBusValid()
        {
            bool isValid = false;
            if (this.NbrOfMetersFoundOnBus != null)
            {
                if (this.NbrOfMetersFoundOnBus == 1)
                {
                    isValid = true;
                }
            }
            return isValid;
        }
        
        /// <summary>
        /// Values are recorded only when present; ReleaseVersion needs a non-empty string. A null
        /// bus current is reported as missing before the range check, so the range message can
        /// safely read .Value.
        /// </summary>
        public override bool Validate()
        {
            if (this.UsedBusCurrent != null)
            {
                AddCurrentTestResult("Used bus current", UsedBusCurrent.Value);
            }
            if (this.PowerToDevice != null)
            {
                AddVoltageTestResult("Power to device", PowerToDevice.Value);
            }
            if (this.SvnVersion != null)
            {
                AddSvnVersionTestResult(SvnVersion.Value);
            }
            if (!string.IsNullOrEmpty(ReleaseVersion))
            {
                AddReleaseVersionTestResult(ReleaseVersion);
            }

            if (this.UsedBusCurrent == null)
            {
                AddLog("Used bus current is missing");
            }
            else if (!IsUsedBusCurrentInRange(0, 4.5))
            {
                AddLog(string.Format("Used bus current is OOB. Measured: {0:0.#} mA, expected: > 0 mA and <= 4.5 mA", UsedBusCurrent.Value));
            }
            else if (HasAnyErrorFlag(MbusMaster.ErrorFlagType.BusOverloadDetected))
            {
                AddLog(string.Format("Error flag(s) detected. Error flags: 0x{0:X2}, unexpected mask: 0x{1:X2}", ErrorFlags.Value, (byte)MbusMaster.ErrorFlagType.BusOverloadDetected));
            }
            else if (!IsNbrOfOverloadsLast24hValid())
            {
                AddLog(string.Format("NbrOfOverloads last 24h invalid. Measured: {0}, expected: 0", NbrOfOverloadsLast24h.Value));
            }
            else if (this.ValidationReferenceSupportedMeters == null)
            {
                AddLog("Validation reference for Max supported meters is missing");
            }
            else if (!IsMaxSupportedMetersValid())
            {
                AddLog(this.MaxSupportedMeters == null ? "Max supported meters is missing" : string.Format("Max supported meters mismatch. Measured: {0}, expected: {1}", this.MaxSupportedMeters.Value, this.ValidationReferenceSupportedMeters.Value));
            }
            else if (this.SvnVersion == null && string.IsNullOrEmpty(ReleaseVersion))
            {
                // This fails only when SvnVersion has been set to null, because it starts at 0 and
                // any non-null value satisfies the check.
                AddLog("Version info is missing. SVN version and release version are both missing");
            }
            else
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null ErrorFlags is treated as having no flags, so the overload check passes.
        /// </summary>
        public bool HasAnyErrorFlag(MbusMaster.ErrorFlagType flag)
        {
            if (ErrorFlags != null)
            {
                return ((ErrorFlags & (byte)flag) != 0);
            }
            return false;
        }
    }
}
