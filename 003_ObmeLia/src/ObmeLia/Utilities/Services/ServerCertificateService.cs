/*
 * Validates TLS server certificates by pinning. The validation callback rejects a certificate in
 * any of these cases: the certificate or chain is missing, there is any SSL policy error, or the
 * sender is neither a WebRequest nor an HttpRequestMessage. After those checks it accepts only
 * when the SHA-256 of the chain's last element is in the hash set given to the constructor.
 * Rejected certificates, except when the certificate or chain is missing, are saved as .cer files,
 * but only while debug logging is enabled.
 */
using ObmeLia.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ObmeLia.Utilities.Services
{
    public class ServerCertificateService: IServerCertificateService
    {
        /// <summary>
        /// Pinned hashes in BitConverter.ToString form. The set is held by reference, so later
        /// changes made by the caller take effect on the next check.
        /// </summary>
        private readonly HashSet<string> CertificateShas;
        private static readonly ILog logger = LogManager.GetLogger<ServerCertificateService>();

        public ServerCertificateService(HashSet<string> certificateShas)
        {
            CertificateShas = certificateShas;
        }

        /// <summary>
        /// Check if CA pinning is valid for the given certificate chain.
        /// </summary>
        public bool IsCaPinningValid(X509Chain chain)
        {
            // X509Chain orders elements from the end-entity certificate toward the root, so the
            // last element is the top of the built chain. An empty chain gives null here and fails
            // the check.
            X509Certificate2 lastCertificate = chain.ChainElements.Cast<X509ChainElement>().LastOrDefault()?.Certificate;

            if (lastCertificate == null)
            {
                return false;
            }

            byte[] hash;
            using (SHA256 sha256 = SHA256.Create())
            {
                hash = sha256.ComputeHash(lastCertificate.RawData);
            }

            // Produces uppercase hex pairs joined by hyphens, such as "3F-A0-...". Entries in
            // CertificateShas must use this exact form to match under the set's comparer.
            string hashString = BitConverter.ToString(hash);
            bool isPinned = CertificateShas.Contains(hashString);

            return isPinned;
        }

        /// <summary>
        /// Validates the servers identity based on CA pinning, error policy and sender
        /// </summary>
        public bool ServerCertificateValidation(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors policyErrors)
        {
            logger.Debug($"Performing validation of server certificate");
            if (cert == null || chain == null)
            {
                logger.Error($"No certificate or chain found during certificate validation");
                return false;
            }

            // Any policy error, such as a name mismatch or an untrusted chain, rejects the
            // certificate before pinning is looked at. A pinned CA therefore never overrides a
            // failed platform validation.
            if (policyErrors != SslPolicyErrors.None)
            {
                logger.Error($"Encountered policy errors {policyErrors} during certificate validation");
                WriteServerCertificateToDisk(cert);
                return false;
            }

            // We only ever expect this from a web request, assert we see this
            if (!(sender is WebRequest || sender is HttpRequestMessage))
            {
                logger.Error($"Invalid web request sent for certificate validation");
                WriteServerCertificateToDisk(cert);
                return false;
            }

            // Reached only for a clean chain from an expected sender. The logged count shows how
            // many pins were configured, so 0 means nothing could match.
            bool validPinning = IsCaPinningValid(chain);
            if (!validPinning)
            {
                logger.Error($"Invalid server certificate found; not in pinned list ({CertificateShas.Count})");
                WriteServerCertificateToDisk(cert);
            }

            return validPinning;
        }

        /// <summary>
        /// Writes server certificate to disk so we can test CA pinning
        /// </summary>
        private void WriteServerCertificateToDisk(X509Certificate cert)
        {
            // Writing is skipped unless debug logging is on, so normal runs leave no files behind
            // for rejected certificates.
            if (!logger.IsDebugEnabled)
            {
                return;
            }

            var logDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "ElveMex", "Logs", "InvalidServerCerts");
            Directory.CreateDirectory(logDir);
            // A local timestamp to the second plus a new GUID keeps two rejections in the same
            // second from overwriting each other. The folder sits under the running account's
            // local application data.
            var outputTempFile = Path.Combine(logDir, "server-" +
                    DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-") +
                    Guid.NewGuid().ToString() +
                    ".cer");
            // X509ContentType.Cert exports only the DER-encoded public certificate.
            File.WriteAllBytes(outputTempFile, cert.Export(X509ContentType.Cert));
            logger.Debug("Wrote invalid server certificate to " + outputTempFile);
        }
    }
}
