namespace Velsavo.Enapi.Models
{
    /// <summary>
    /// Represents modem communication settings, such as proxy and user credentials.
    /// </summary>
    public class EnapiModemCommSettings
    {
        /// <summary>
        /// Gets or sets the hostname of the upload proxy.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Gets or sets the port number of the upload proxy.
        /// </summary>
        public string Port { get; set; }

        /// <summary>
        /// Gets or sets the username for uploading.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password for uploading.
        /// </summary>
        public string Password { get; set; }
    }
}
