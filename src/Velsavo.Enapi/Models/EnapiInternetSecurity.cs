namespace Velsavo.Enapi.Models
{
    /// <summary>
    /// Represents internet security, such as TLS.
    /// </summary>
    public class EnapiInternetSecurity
    {
        public EnapiTls Tls { get; set; }

        /// <summary>
        /// Nullable, so Authmode and SNI can be left unset.
        /// </summary>
        public EnapiAuthmode? Authmode { get; set; }

        public bool? SNI { get; set; }
    }
}
