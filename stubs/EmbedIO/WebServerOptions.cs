// Stand-in for EmbedIO (not served here): the addresses (and certificate) a WebServer listens on.
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace EmbedIO
{
    public class WebServerOptions
    {
        public List<string> UrlPrefixes { get; } = new List<string>();

        public X509Certificate2 Certificate { get; private set; }

        public WebServerOptions WithUrlPrefixes(params string[] urlPrefixes)
        {
            UrlPrefixes.AddRange(urlPrefixes);
            return this;
        }

        public WebServerOptions WithCertificate(X509Certificate2 certificate)
        {
            Certificate = certificate;
            return this;
        }
    }
}
