/*
 * Read-only file contract: name, full path and symbolic link target.
 */
namespace ObmeLia.Extensions
{
    public interface IFileInfo
    {
        string Name { get; }
        string FullName { get; }
        string LinkTarget { get; }
    }
}
