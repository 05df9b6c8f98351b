using ObmeLia.Extensions;

namespace ObmeLia.Utilities.Services;

/// <summary>
/// The overloads mirror those of Directory and File in System.IO, and the UnixFileMode ones take
/// the mode to create with.
/// </summary>
public interface IFilesystemService
{
    IEnumerable<string> EnumerateDirectories(string path);
    IEnumerable<string> EnumerateDirectories(string path, string searchPattern);
    IEnumerable<string> EnumerateDirectories(string path, string searchPattern, SearchOption searchOption);
    IEnumerable<string> EnumerateDirectories(string path, string searchPattern, EnumerationOptions enumerationOptions);
    DirectoryInfo CreateDirectory(string path);
    DirectoryInfo CreateDirectory(string path, UnixFileMode unixCreateMode);
    IEnumerable<string> EnumerateFiles(string path);
    IEnumerable<string> EnumerateFiles(string path, string searchPattern);
    IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption);
    IEnumerable<string> EnumerateFiles(string path, string searchPattern, EnumerationOptions enumerationOptions);
    bool DirectoryExists(string path);
    /// <summary>
    /// Like EnumerateFiles, but each entry is an IFileInfo rather than a path.
    /// </summary>
    IEnumerable<IFileInfo> EnumerateFilesExtended(string path);
    IEnumerable<IFileInfo> EnumerateFilesExtended(string path, string searchPattern);
    IEnumerable<IFileInfo> EnumerateFilesExtended(string path, string searchPattern, SearchOption searchOption);
    IEnumerable<IFileInfo> EnumerateFilesExtended(string path, string searchPattern, EnumerationOptions enumerationOptions);
    string[] ReadAllLines(string path);
    string ReadAllText(string path);
    byte[] ReadAllBytes(string path);
    void WriteAllText(string path, string contents);
    void WriteAllBytes(string path, byte[] bytes);
    void WriteAllBytes(string path, byte[] bytes, UnixFileMode createMode);
    long GetSize(string path);
    bool FileExists(string path);
    /// <summary>
    /// MoveFile does not overwrite unless asked, while CopyFile requires the choice to be stated.
    /// </summary>
    void MoveFile(string src, string dst, bool overwrite = false);
    void CopyFile(string src, string dst, bool overwrite);
    void TruncateFile(string path);
    void DeleteFile(string path);
    string GetFinalPath(string path);
}
