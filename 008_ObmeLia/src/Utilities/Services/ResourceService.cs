using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ObmeLia.Utilities.Services
{
    public class ResourceService : IResourcesService
    {
        /// <summary>
        /// The SHA-256 fingerprints ("AB-01-...") of the CA certificates embedded in the program
        /// under a pinnedcacerts folder.
        /// </summary>
        public HashSet<string> LoadPinnedCaCertificatesFromResources()
        {
            var assembly = Assembly.GetEntryAssembly();
            return assembly.GetManifestResourceNames()
                .Where(name => name.Contains("pinnedcacerts", StringComparison.OrdinalIgnoreCase))
                .Select(name => ReadAll(assembly.GetManifestResourceStream(name)))
                .Select(bytes => BitConverter.ToString(SHA256.HashData(X509CertificateLoader.LoadCertificate(bytes).RawData)))
                .ToHashSet();
        }

        /// <summary>
        /// Maps URI segments to a dotted resource name. For example, "/Assets/Icons/a.png" becomes
        /// "Assets.Icons.a.png". The name is matched case-insensitively in the given assembly,
        /// else the entry assembly.
        /// </summary>
        public byte[] LoadResourceFromApplication(Uri resourceUri, Assembly assembly = null)
        {
            var resourceSegments = resourceUri.Segments.Select(s => s.Trim('/')).Where(s => !string.IsNullOrWhiteSpace(s));
            var resourceName = String.Join(".", resourceSegments);

            return ReadAll(GetResourceStream(resourceName, assembly ?? Assembly.GetEntryAssembly()));
        }

        private static byte[] ReadAll(Stream stream)
        {
            using var destination = new MemoryStream();
            stream.CopyTo(destination);
            return destination.ToArray();
        }

        private Stream GetResourceStream(string resourceName, Assembly assembly)
        {
            // Single throws unless exactly one manifest resource matches, whether none do or
            // several differ only by case.
            var fqName = assembly.GetManifestResourceNames().Single(str => str.Equals(resourceName,StringComparison.OrdinalIgnoreCase));
            return assembly.GetManifestResourceStream(fqName);
        }
    }
}
