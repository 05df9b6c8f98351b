/*
 * Reads resources embedded in an assembly's manifest and returns them as bytes or as certificate
 * fingerprints. LoadPinnedCaCertificatesFromResources finds every embedded resource whose name
 * contains the pinned CA folder. It loads each one as an X.509 certificate and keeps a SHA-256
 * fingerprint of its raw data. LoadResourceFromApplication turns a resource URI into a
 * dot-separated name suffix through GetNormalizedResourceSuffix and GetDotSeparatedPath, then
 * reads the first manifest resource that ends with it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services
{
    public class ResourcesService : IResourcesService
    {
        private static readonly ILog _logger = LogManager.GetLogger<ResourcesService>();
        /// <summary>
        /// GetDotSeparatedPath turns this into "resources.pinnedcacerts", and
        /// GetResourcePathsFromFolder wraps that in dots so only a whole folder segment matches.
        /// </summary>
        private static readonly string CA_CERTS_PATH = @"resources/pinnedcacerts";

        public HashSet<string> LoadPinnedCaCertificatesFromResources()
        {
            var assembly = typeof(ResourcesService).Assembly;
            var result = new HashSet<string>(
                GetResourcePathsFromFolder(assembly)
                    .Select(resourceName =>
                    {
                        var certificate = X509CertificateLoader.LoadCertificate(ReadManifestResource(assembly, resourceName));
                        using (var sha256 = SHA256.Create())
                        {
                            // BitConverter gives uppercase hex pairs joined by hyphens, and the
                            // set drops duplicates when the same certificate is embedded twice.
                            return BitConverter.ToString(sha256.ComputeHash(certificate.RawData));
                        }
                    })
            );

            // An empty set is logged and reported but still returned rather than thrown.
            if (result.Count == 0)
            {
                _logger.ErrorAndReport("Failed to find embedded pinned CA Certificates");
            }

            return result;
        }

        public byte[] LoadResourceFromApplication(Uri resourceUri, Assembly assembly = null)
        {
            assembly ??= Assembly.GetEntryAssembly();
            // The leading dot makes the suffix match only at a segment boundary:
            // ".Images.logo.png" matches "App.Images.logo.png" but not "App.MyImages.logo.png".
            var normalizedResourceSuffix = $@".{GetNormalizedResourceSuffix(resourceUri)}";

            const StringComparison comparison = StringComparison.OrdinalIgnoreCase;

            // When several names share the suffix, the first case-insensitive match wins.
            // Unreadable names yield an empty list, which leads to the FileNotFoundException
            // below.
            var manifestName = SafeGetManifestResourceNames(assembly)
                .FirstOrDefault(n => n.EndsWith(normalizedResourceSuffix, comparison));

            if (manifestName != null)
            {
                return ReadManifestResource(assembly, manifestName);
            }

            throw new FileNotFoundException($"Could not locate an embedded resource matching '{resourceUri}'.");
        }

        public string GetNormalizedResourceSuffix(Uri resourceUri)
        {
            return GetNormalizedResourceSuffix(resourceUri.AbsolutePath);
        }
        public string GetNormalizedResourceSuffix(string path)
        {
            // For "/App;component/Images/logo.png" the dotted path is
            // "App;component.Images.logo.png". Splitting on ";component" and keeping the last
            // piece leaves "Images.logo.png" once the leading dot is trimmed. Paths with neither
            // prefix pass through whole.
            return GetDotSeparatedPath(path).Split(_resourcePathPrefixes, StringSplitOptions.None).Last().TrimStart('.');
        }

        private readonly string[] _resourcePathPrefixes = { ",,,", ";component" };

        //
        // Helpers
        //

        internal string GetDotSeparatedPath(string path)
        {
            var dottedPath = path.Trim(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                .Replace(Path.DirectorySeparatorChar, '.')
                .Replace(Path.AltDirectorySeparatorChar, '.');

            // Dropping empty or blank segments collapses doubled separators, so "a//b" and "a..b"
            // both become "a.b".
            return string.Join(".", dottedPath.Split('.').Where(segment => !string.IsNullOrWhiteSpace(segment)));
        }

        private IList<string> GetResourcePathsFromFolder(Assembly assembly)
        {
            var normalizedFolderName = string.Join(string.Empty, ".", GetDotSeparatedPath(CA_CERTS_PATH), ".");
            return assembly.GetManifestResourceNames()
                .Where(name => name.IndexOf(normalizedFolderName, StringComparison.OrdinalIgnoreCase) >= 0)
                .ToList();
        }

        private static IEnumerable<string> SafeGetManifestResourceNames(Assembly assembly)
        {
            try
            {
                return assembly.GetManifestResourceNames();
            }
            catch (Exception ex)
            {
                _logger.ErrorAndReport("Failed to read assembly resource names", ex);
                return Enumerable.Empty<string>();
            }
        }

        private static byte[] ReadManifestResource(Assembly assembly, string manifestResourceName)
        {
            using (var stream = assembly.GetManifestResourceStream(manifestResourceName))
            {
                // GetManifestResourceStream returns null for an unknown name, and that case
                // becomes a FileNotFoundException here. Otherwise the whole stream is buffered
                // into a byte array.
                if (stream == null)
                {
                    throw new FileNotFoundException($"Embedded resource '{manifestResourceName}' was not found in assembly '{assembly.GetName().Name}'.");
                }

                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }
    }
}
