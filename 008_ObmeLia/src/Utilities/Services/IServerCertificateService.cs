/*
 * Checks a server's TLS certificate, with a pinned-CA test on a chain and a callback shaped like
 * .NET's RemoteCertificateValidationCallback.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace ObmeLia.Utilities.Services
{
    public interface IServerCertificateService
    {
        bool IsCaPinningValid(X509Chain chain);
        bool ServerCertificateValidation(object sender, X509Certificate? cert, X509Chain? chain, SslPolicyErrors policyErrors);
    }
}
