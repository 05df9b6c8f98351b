namespace AutoUpdateService.Appcast
{
    /// <summary>
    /// Base of the updaters that apply a version found in an appcast.
    /// </summary>
    public abstract class UpdaterBase
    {
    }
}
