using Velsavo.Mbus.Models;
using System;

namespace Velsavo.Enapi.Models
{
    /// <summary>
    /// Represents a device (may be used as a encryption key for a device).
    /// </summary>
    public class EnapiDeviceId
    {
        /// <summary>
        /// Gets or sets the manufacturer ID for a device.
        /// </summary>
        public string ManufacturerCode { get; set; }

        /// <summary>
        /// Gets or sets the identification number for a device.
        /// </summary>
        public string IdentificationNumber { get; set; }

        /// <summary>
        /// Gets or sets the meter version for a device.
        /// </summary>
        public byte Version { get; set; }

        /// <summary>
        /// Gets or sets the M-Bus device type for a device.
        /// </summary>
        public MbusDeviceType DeviceType { get; set; }

        /// <summary>
        /// Method for converting the custom meter fields into a human-readable string.
        /// </summary>
        /// <returns>A human-readable string representative of the fields in this class.</returns>
        public override string ToString()
        {
            // Only the identification number and manufacturer code are shown, so two devices
            // differing just in Version or DeviceType print the same. A null field formats as an
            // empty string, e.g. " (ABC)".
            return String.Format("{0} ({1})", IdentificationNumber, ManufacturerCode);
        }
    }
}
