namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// Supplies embedded data, such as the pinned CA certificate set, from application resources.
    /// </summary>
    public interface IResourcesService
    {
        HashSet<string> LoadPinnedCaCertificatesFromResources();
        /// <summary>
        /// Looks in the given assembly, or in the entry assembly when none is given.
        /// </summary>
        byte[] LoadResourceFromApplication(Uri resourceUri, System.Reflection.Assembly assembly = null);
    }
}
