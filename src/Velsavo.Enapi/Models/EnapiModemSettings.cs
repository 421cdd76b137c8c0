namespace Velsavo.Enapi.Models
{
    /// <summary>
    /// Represents modem settings.
    /// </summary>
    public class EnapiModemSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether the modem should be enabled (if not saving energy). Enabled = false => Modem shuts
        /// down after setting time from UTC reset.
        /// </summary>
        public bool GprsEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the modem is active.
        /// </summary>
        public bool? GprsActive { get; set; }
    }
}
