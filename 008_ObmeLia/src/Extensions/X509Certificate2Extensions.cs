using System.Security.Cryptography.X509Certificates;


namespace ObmeLia.Extensions
{
    public static class X509Certificate2Extensions
    {
        /// <summary>
        /// Returns the subject common name string from an X509 Certificate:
        /// https://learn.microsoft.com/en-us/dotnet/api/system.security.cryptography.x509certificates.x509certificate2.getnameinfo
        /// </summary>
        public static string? GetSubjectCommonName(this X509Certificate2? cert)
        {
            // A null certificate throws NullReferenceException, even though the parameter is
            // nullable.
            if (cert == null) {
                throw new NullReferenceException();
            }

            // Passing false reads the subject rather than the issuer.
            return cert.GetNameInfo(X509NameType.SimpleName, false);
        }
    }
}
