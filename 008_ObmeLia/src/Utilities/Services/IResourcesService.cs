namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// Supplies embedded data, such as the pinned CA certificate set, from application resources.
    /// </summary>
    public interface IResourcesService
    {
        HashSet<string> LoadPinnedCaCertificatesFromResources();
        byte[] LoadResourceFromApplication(Uri resourceUri);
    }
}
