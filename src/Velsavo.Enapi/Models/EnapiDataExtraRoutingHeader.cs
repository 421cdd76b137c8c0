using System;
using System.Linq;

namespace Velsavo.Enapi.Models
{
    /// <summary>
    /// Represents <see cref="EnapiPacket"/> information regarding a finding a route to the intended destination.
    /// </summary>
    public class EnapiDataExtraRoutingHeader
    {
        /// <summary>
        /// Gets or sets the complete size in bytes of the optional routing header.
        /// </summary>
        public uint HeaderSize { get; set; }

        /// <summary>
        /// Gets or sets the version of the routing header.
        /// </summary>
        public byte Version { get; set; }

        /// <summary>
        /// Gets or sets the address this packet originates from.
        /// </summary>
        public string FromAddress { get; set; }

        /// <summary>
        /// Gets or sets data reserved for specific fields for packaged data.
        /// </summary>
        public byte InfoData { get; set; }

        /// <summary>
        /// Gets or sets the number of hops before this packet reached its intended destination.
        /// </summary>
        public byte HopCount { get; set; }

        /// <summary>
        /// Gets or sets the RSSI in dBm from the last device in this packet's path.
        /// </summary>
        public byte RelativeRssi { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device was listening for the whole duration of this packet's timeout.
        /// </summary>
        public bool ListeningNow { get; set; }

        /// <summary>
        /// Gets or sets how long in seconds it will be until this device switches its mode.
        /// </summary>
        public uint TimeToChange { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this packet originates from a micro repeater.
        /// </summary>
        public bool DataFromMicroRepeater { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the device is connected to mains power.
        /// </summary>
        public bool MainsConnected { get; set; }

        /// <summary>
        /// Gets or sets the reason why the device is listening active.
        /// </summary>
        public byte ListenActiveReason { get; set; }

        /// <summary>
        /// Gets or sets the current time according to the device.
        /// </summary>
        public DateTime CurrentTime { get; set; }

        /// <summary>
        /// Printed by ToString only for version 9 headers.
        /// </summary>
        public ushort StartTime { get; set; }

        /// <summary>
        /// Printed only for version 9. A null array prints as an empty list.
        /// </summary>
        public DayOfWeek[] ListenDaysOfWeek { get; set; }

        /// <summary>
        /// Method for converting the routing header fields into a human-readable string.
        /// </summary>
        /// <returns>A human-readable string representative of the fields in this class.</returns>
        public override string ToString()
        {
            string ret = "Routing header; Version: " + Version.ToString() + ", FromAddress: " + FromAddress + ", InfoData: " + InfoData.ToString() +
                ", RelativeRssi:" + RelativeRssi.ToString() + ", HopCount: " + HopCount.ToString() + ", ListeningNow: " + ListeningNow.ToString() +
                ", TimeToChange: " + TimeToChange.ToString();

            if (Version == 9)
            {
                ret += ", ListenDaysOfWeek: " + (ListenDaysOfWeek == null ? "" : String.Join(",", ListenDaysOfWeek)) +
                    ", DataFromMicroRepeater: " + DataFromMicroRepeater.ToString() + ", MainsConnected:" + MainsConnected.ToString() +
                    ", ListenActiveReason: " + ListenActiveReason.ToString() + ", CurrentTime: " + CurrentTime.ToString() +
                    ", StartTime: " + StartTime.ToString();
            }

            return ret;
        }
    }
}
