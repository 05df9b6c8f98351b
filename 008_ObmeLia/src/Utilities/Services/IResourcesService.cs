using System.Reflection;

namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// Supplies embedded data, such as the pinned CA certificate set, from application resources.
    /// </summary>
    public interface IResourcesService
    {
        HashSet<string> LoadPinnedCaCertificatesFromResources();
        /// <summary>
        /// The embedded resource at the URI's path, from the given assembly or else the program's.
        /// </summary>
        byte[] LoadResourceFromApplication(Uri resourceUri, Assembly assembly = null);
    }
}
