/*
 * Models a two-port pulse counter. Validate records both counters and passes only when each port
 * has counted at least one pulse.
 */
using Velsavo.Mbus.Models;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusGeneralPulseCounter : MbusDeviceBase
    {
        public ulong NbrOfPulsesOnPort1
        {
            get;
            set;
        }
        public ulong NbrOfPulsesOnPort2
        {
            get;
            set;
        }

        public MbusGeneralPulseCounter(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
            : base(linkHeader, transportHeader)
        {
        }

        /// <summary>
        /// Port 1 is checked before port 2, so when both are zero only the port 1 message is
        /// logged. Both counts are recorded before either check.
        /// </summary>
        public override bool Validate()
        {
            AddQuantityTestResult("Nbr of pulses on port 1", NbrOfPulsesOnPort1);
            AddQuantityTestResult("Nbr of pulses on port 2", NbrOfPulsesOnPort2);

            bool overallSuccess = false;

            if (NbrOfPulsesOnPort1 == 0)
            {
                AddLog(string.Format("Missing pulse counter value on port 1. Measured: {0}, expected: > 0", NbrOfPulsesOnPort1));
            }
            else if (NbrOfPulsesOnPort2 == 0)
            {
                AddLog(string.Format("Missing pulse counter value on port 2. Measured: {0}, expected: > 0", NbrOfPulsesOnPort2));
            }
            else
            {
                overallSuccess = true;
            }

            return overallSuccess;
        }
    }
}
