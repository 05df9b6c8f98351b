using ObmeLia.Logging;
using ObmeLia.Utilities.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using ObmeLia.Utilities;
using Polly;

class ServerCertificateValidator : IServerCertificateService
{
    private static readonly ILog log = LogManager.GetLogger<ServerCertificateValidator>();
    private readonly HashSet<string> pinnedPublicKeys;

    public ServerCertificateValidator(HashSet<string> pinnedPublicKeys)
    {
        this.pinnedPublicKeys = pinnedPublicKeys;
    }

    public bool IsCaPinningValid(X509Chain chain)
    {
        X509Certificate2 intermediateCert = null;
        SHA256 crypt = null;

        var intermediateCertElement = chain.ChainElements.Cast<X509ChainElement>().LastOrDefault();
        if (intermediateCertElement == null)
        {
            return false;
        }
        else
        {
            intermediateCert = intermediateCertElement.Certificate;
        }

        if (intermediateCert == null)
        {
            return false;
        }

        if (crypt == null)
        {
            crypt = SHA256.Create();
        }
        try
        {
            byte[] hash = crypt.ComputeHash(intermediateCert.RawData);
            return this.pinnedPublicKeys.Contains(BitConverter.ToString(hash));
        }
        finally
        {
            crypt?.Dispose();
        }
    }

    /// <summary>
    /// Delegate method to be registered as ServerCertificateCallback. This provides 
    /// additional checks on the intermediate certificate. Because the intermediate certificate is not stored
    /// in the local machine store, we saw that in Windows Home versions, the outbound web requests
    /// would throw unrecognized authority errors. Hence, this method provides an additional check specifically
    /// on the intermediate certificate.
    /// https://msdn.microsoft.com/en-us/library/system.net.security.remotecertificatevalidationcallback(v=vs.110).aspx
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="cert"></param>
    /// <param name="chain"></param>
    /// <param name="policyErrors"></param>
    /// <returns>true if the server certificate is valid</returns>
    public bool ServerCertificateValidation(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors policyErrors)
    {
        log.Debug($"Starting server certificate validation({nameof(ServerCertificateValidation)})");

        // cert and chain should be set
        if (cert == null || chain == null)
        {
            log.Error("The cert cannot be null. Rejecting the request");
            return false;
        }

        // any policy error rejects the request
        if (policyErrors != SslPolicyErrors.None)
        {
            // errors are of the form SslPolicyErrors.RemoteCertificateNameMismatch
            log.Error(string.Format("SSL PolicyErrors detected, Errors: {0}Rejecting Request.", policyErrors));
            LogExportOfCertificate(cert);
            return false;
        }

        // check if the the sender is a web request or http request.
        // If it is neither, something is fishy - abort!
        if (!(sender is WebRequest) && !(sender is HttpRequestMessage))
        {
            log.Error("The sender of this web request is not a Webrequest. Rejecting the request.");
            LogExportOfCertificate(cert);
            return false;
        }

        bool isPinningValid = IsCaPinningValid(chain);
        if (!isPinningValid)
        {
            log.Error(string.Format("CA pinning validation failed against {0} pinned keys. Rejecting Request.", this.pinnedPublicKeys.Count));
            LogExportOfCertificate(cert);
        }

        return isPinningValid;
    }

    private void LogExportOfCertificate(X509Certificate cert)
    {
        if (!log.IsDebugEnabled)
        {
            return;
        }

        string fileName;

        string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Valnovan", "DeviceHealth", "DebugCerts");

        Directory.CreateDirectory(filePath);

        fileName = "DebugCert_" + DateTime.Now.ToString("yyyy_MM_dd_") + Guid.NewGuid().ToString() + ".crt";

        fileName = Path.Combine(filePath, fileName);
        File.WriteAllBytes(fileName, cert.Export(X509ContentType.Cert));

        log.Debug("Exported bad certificate to: " + fileName);
    }
}
