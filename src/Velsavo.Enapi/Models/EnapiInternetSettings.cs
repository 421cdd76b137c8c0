namespace Velsavo.Enapi.Models
{
    /// <summary>
    /// Represents GPRS settings.
    /// </summary>
    public class EnapiInternetSettings
    {
        /// <summary>
        /// Gets or sets the access point name (APN) for GPRS subscription.
        /// </summary>
        public string APN { get; set; }

        /// <summary>
        /// Gets or sets the hostname of the network time protocol (NTP) server.
        /// </summary>
        public string NTP { get; set; }
    }
}
