/*
 * Represents a repeater device holding an SVN version, a routing slot count and a battery voltage.
 * Validate records all three as test results and always passes, so it reports the values without
 * judging them.
 */
using Velsavo.Mbus.Models;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusUnidirectionalRepeater : MbusDeviceBase
    {
        public ushort SvnVersion { get; set; }
        public ushort NbrOfUsedRoutingSlots { get; set; }
        public ushort CurrentBatteryVoltage { get; set; }

        public MbusUnidirectionalRepeater(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
            : base(linkHeader, transportHeader)
        {
        }

        public override bool Validate()
        {
            this.AddQuantityTestResult("Nbr of used routing slots", NbrOfUsedRoutingSlots);
            this.AddVoltageTestResult("Current battery voltage", CurrentBatteryVoltage);
            this.AddSvnVersionTestResult(this.SvnVersion);
            return true;
        }
    }
}
