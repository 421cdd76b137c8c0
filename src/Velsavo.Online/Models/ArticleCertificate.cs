/*
 * Names a set of root, client and client key certificates, each held as a string next to a URL
 * string, and shows the name as its text.
 */
namespace Velsavo.Online.Models
{
    public class ArticleCertificate : IdentifiableObject<ArticleCertificate>
    {
        public string Name { get; set; }
        public string RootCertificate { get; set; }
        public string RootCertificateUrl { get; set; }
        public string ClientCertificate { get; set; }
        public string ClientCertificateUrl { get; set; }
        public string ClientKeyCertificate { get; set; }
        public string ClientKeyCertificateUrl { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
