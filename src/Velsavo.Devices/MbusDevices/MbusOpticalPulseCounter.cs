/*
 * Holds a pulse count from the device, records it as a quantity result, and passes validation only
 * when the count is non-zero.
 */
using Velsavo.Mbus.Models;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusOpticalPulseCounter : MbusDeviceBase
    {
        public ulong NbrOfPulses { get; set; }

        public MbusOpticalPulseCounter(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
            : base(linkHeader, transportHeader)
        {
        }

        public override bool Validate()
        {
            this.AddQuantityTestResult("Nbr of pulses", this.NbrOfPulses);

            bool pulseCounterValid = false;
            // Zero is treated as missing because the count is a plain ulong with no null state.
            if (this.NbrOfPulses == 0)
            {
                this.AddLog($"Missing pulse counter value. Measured: {this.NbrOfPulses}, expected: > 0");
            }
            else
            {
                pulseCounterValid = true;
            }

            return pulseCounterValid;
        }
    }
}
