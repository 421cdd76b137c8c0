namespace Velsavo.Enapi.Models
{
    /// <summary>
    /// Represents an answer to a custom query. Acts like a mirrored <see cref="EnapiQuery" />.
    /// </summary>
    public class EnapiCustomQueryResponse
    {
        /// <summary>
        /// Gets or sets the cmd bytes of the command being replied to.
        /// </summary>
        public byte[] RequestCommand { get; set; }

        /// <summary>
        /// Gets or sets the payload (optional parameters) of the command being replied to.
        /// </summary>
        public byte[] RequestPayload { get; set; }

        /// <summary>
        /// Gets or sets the answer for the cmd bytes.
        /// </summary>
        public byte[] ResponseCommand { get; set; }

        /// <summary>
        /// Gets or sets the answer for the payload (optional parameters).
        /// </summary>
        public byte[] ResponsePayload { get; set; }
    }
}
