/*
 * Exposes a directory's short name and its full path, read-only.
 */
namespace ObmeLia.Extensions
{
    public interface IDirectoryInfo
    {
        string Name { get; }
        string FullName { get; }
    }
}
