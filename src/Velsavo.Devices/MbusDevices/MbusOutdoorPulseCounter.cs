/*
 * Holds a current time, a pulse count, error flags, three stored pulse and time readings, and a
 * software version. Validate records the time and the count, and passes only when the count is
 * non-zero. The stored readings, error flags and version are carried on the object but Validate
 * does not examine them.
 */
using Velsavo.Mbus.Models;
using System;

namespace Velsavo.Devices.MbusDevices
{
    public class MbusOutdoorPulseCounter : MbusDeviceBase
    {
        public DateTime CurrentTime { get; set; }
        public ulong NbrOfPulses { get; set; }
        public ushort ErrorFlags { get; set; }
        public Storage DueDate0 { get; set; }
        public Storage DueDate1 { get; set; }
        public Storage DueDate2 { get; set; }
        public ushort SoftwareVersion { get; set; }

        public MbusOutdoorPulseCounter(MbusLinkHeader linkHeader, MbusTransportHeader transportHeader)
            : base(linkHeader, transportHeader)
        {
        }

        public override bool Validate()
        {
            this.AddTestResult("Current time", CurrentTime);
            this.AddQuantityTestResult("Nbr of pulses", NbrOfPulses);

            bool pulseCounterValid = false;
            // Zero counts as a missing reading, so a counter that has never seen a pulse fails
            // validation.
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

        /// <summary>
        /// Pairs a pulse count with the time it belongs to, and is used for each of the three
        /// due-date properties.
        /// </summary>
        public class Storage
        {
            public ulong NbrOfPulses { get; set; }
            public DateTime DateTime { get; set; }
        }
    }
}
