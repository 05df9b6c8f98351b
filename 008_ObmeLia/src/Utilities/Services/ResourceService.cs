using System.Reflection;

namespace ObmeLia.Utilities.Services
{
    public class ResourceService : IResourcesService
    {
        /// <summary>
        /// Maps URI segments to a dotted resource name. For example, "/Assets/Icons/a.png" becomes
        /// "Assets.Icons.a.png". The name is matched case-insensitively in the entry assembly.
        /// </summary>
        public byte[] LoadResourceFromApplication(Uri resourceUri)
        {
            var resourceSegments = resourceUri.Segments.Select(s => s.Trim('/')).Where(s => !string.IsNullOrWhiteSpace(s));
            var resourceName = String.Join(".", resourceSegments);

            using var destination = new MemoryStream();
            GetResourceStream(resourceName).CopyTo(destination);
            return destination.ToArray();
        }

        private Stream GetResourceStream(string resourceName)
        {
            var assembly = Assembly.GetEntryAssembly();
            // Single throws unless exactly one manifest resource matches, whether none do or
            // several differ only by case.
            var fqName = assembly.GetManifestResourceNames().Single(str => str.Equals(resourceName,StringComparison.OrdinalIgnoreCase));
            return assembly.GetManifestResourceStream(fqName);
        }
    }
}
