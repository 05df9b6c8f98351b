/*
 * Decides whether a TLS server certificate is accepted. Null inputs, any SSL policy error, and
 * senders other than WebRequest or HttpRequestMessage are rejected first. Pinning runs last, in
 * IsCaPinningValid, which hashes the chain's final element with SHA-256 and looks the digest up in
 * the pin set. ServerCertificateValidation has the RemoteCertificateValidationCallback signature.
 * When debug logging is on, each rejection after the null checks also saves the certificate to
 * disk.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using System.Collections.Generic;

namespace LanteLor.Apps
{
    class ServerCertificateService : IServerCertificateService
    {
        private static readonly ILog Logger = LogManager.GetLogger<ServerCertificateService>();
        /// <summary>
        /// Pins must use BitConverter.ToString format (uppercase hex byte pairs joined by hyphens,
        /// 32 pairs for SHA-256), or no lookup can match.
        /// </summary>
        private readonly HashSet<string> _validCaPins;
        
        public ServerCertificateService(HashSet<string> validCaPins)
        {
            // The set is kept by reference, so changes the caller makes later affect validation.
            _validCaPins = validCaPins;
        }
        
        public bool IsCaPinningValid(X509Chain chain)
        {
            // Cert Pinning: Cert Authority certificate digest must match a list of expected digest values
            X509Certificate2 certPinningParent = chain.ChainElements.Cast<X509ChainElement>().LastOrDefault()?.Certificate;
            // An empty chain has no last element, so pinning fails rather than throwing.
            if (certPinningParent == null) return false;
            
            using (SHA256 sha256 = SHA256.Create())
            {
                // The digest covers the certificate's full encoded bytes, not just its public key.
                byte[] digest = sha256.ComputeHash(certPinningParent.RawData);
                var hash = BitConverter.ToString(digest);
                return _validCaPins.Contains(hash);
            }
        }
        
        public bool ServerCertificateValidation(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors policyErrors)
        {
            Logger.Debug(Localization.Resources.CERTIFICATE_CALLBACK_STARTED);

            if (cert == null)
            {
                Logger.Error(Localization.Resources.CERTIFICATE_RECEIVED_WAS_NULL);
                return false;
            }

            if (chain == null)
            {
                Logger.Error(Localization.Resources.CERTIFICATE_CHAIN_WAS_NULL);
                return false;
            }

            // Check for any errors raised by the cert chain itself
            if (policyErrors != SslPolicyErrors.None)
            {
                Logger.Error(string.Format(Localization.Resources.CERTIFICATE_CHAIN_ERROR, policyErrors));
                CaptureCertificate(cert);
                return false;
            }

            // Server certificate validation
            switch (sender)
            {
                // Only these two sender types continue; a null sender matches no case and goes to
                // the default branch.
                case WebRequest _:
                case HttpRequestMessage _:
                    break;
                default:
                    Logger.Error(Localization.Resources.CERTIFICATE_RECEIVED_SENDER_WAS_NULL);
                    CaptureCertificate(cert);
                    return false;
            }

            // Cert Pinning: Check for CA certificate digest match
            var caPinningValid = IsCaPinningValid(chain);
            if (caPinningValid)
            {
                // Success!
                return true;
            }
            // The message reports the number of configured pins, not the digest computed here.
            Logger.Error(string.Format(Localization.Resources.CERTIFICATE_CHAIN_ERROR_CA_PINNING_FAILED,  _validCaPins.Count));
            CaptureCertificate(cert);
            // The value is always false at this point.
            return caPinningValid;
        }

        private void CaptureCertificate(X509Certificate certificate)
        {
            // Without debug logging, rejections cause no file I/O.
            if (!Logger.IsDebugEnabled)
            {
                return;
            }

            var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "LanteLor",
                "LanteLor",
                "Certificates");
            Directory.CreateDirectory(folderPath);
            // The "hh" format is 12-hour, so timestamps can repeat; the GUID keeps file names
            // unique.
            var fileName = $"cert{DateTime.Now.ToString("yyyy-MM-dd-hh-mm-ss")}{Guid.NewGuid()}.pem";
            var filePath = Path.Combine(folderPath, fileName);
            
            // Export with X509ContentType.Cert yields DER-encoded bytes.
            File.WriteAllBytes(filePath, certificate.Export(X509ContentType.Cert));
            Logger.Debug($"{Localization.Resources.CERTIFICATE_CAPTURED_DEBUG} {filePath}");
        }
    }
}
