/*
 * JSON shape of a certificate set attached to an article. It holds a name plus root, client and
 * client key certificates, each available both as an inline string and as a URL. The two forms are
 * independent properties, and either one is null when the JSON omits it.
 */
using Newtonsoft.Json;

namespace Velsavo.Online.Dtos
{
    public class ArticleCertificateDto : CommonIdentifiableObjectDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("rootCertificate")]
        public string RootCertificate { get; set; }

        [JsonProperty("rootCertificateUrl")]
        public string RootCertificateUrl { get; set; }

        [JsonProperty("clientCertificate")]
        public string ClientCertificate { get; set; }

        [JsonProperty("clientCertificateUrl")]
        public string ClientCertificateUrl { get; set; }

        [JsonProperty("clientKeyCertificate")]
        public string ClientKeyCertificate { get; set; }

        [JsonProperty("clientKeyCertificateUrl")]
        public string ClientKeyCertificateUrl { get; set; }
    }
}
