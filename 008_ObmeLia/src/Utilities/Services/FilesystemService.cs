/*
 * Thin instance wrapper over the static System.IO Directory, File and FileInfo calls, so code that
 * takes an IFilesystemService can be handed a substitute; ProcessService uses it to walk /proc.
 * Each method passes its arguments straight through and lets the library's exceptions reach the
 * caller. The Extended enumerations wrap each FileInfo in a FileInfoAdapter so callers work
 * through IFileInfo. Two overloads add a Unix permission mode that is used when a file or
 * directory is created. No state is kept between calls.
 */
using System.Security;
using ObmeLia.Extensions;

namespace ObmeLia.Utilities.Services;

public class FilesystemService : IFilesystemService
{
    /// <summary>
    /// Directory.EnumerateDirectories yields full paths lazily, one at a time, as the caller
    /// iterates.
    /// </summary>
    public IEnumerable<string> EnumerateDirectories(string path)
    {
        return Directory.EnumerateDirectories(path);
    }

    public IEnumerable<string> EnumerateDirectories(string path, string searchPattern)
    {
        return Directory.EnumerateDirectories(path, searchPattern);
    }

    public IEnumerable<string> EnumerateDirectories(string path, string searchPattern, SearchOption searchOption)
    {
        return Directory.EnumerateDirectories(path, searchPattern, searchOption);
    }

    public IEnumerable<string> EnumerateDirectories(string path, string searchPattern, EnumerationOptions enumerationOptions)
    {
        return Directory.EnumerateDirectories(path, searchPattern, enumerationOptions);
    }

    public DirectoryInfo CreateDirectory(string path)
    {
        return Directory.CreateDirectory(path);
    }

    /// <summary>
    /// The mode applies to directories this call creates; a directory that already exists is
    /// returned as it is.
    /// </summary>
    public DirectoryInfo CreateDirectory(string path, UnixFileMode unixCreateMode)
    {
        return Directory.CreateDirectory(path, unixCreateMode);
    }

    public IEnumerable<string> EnumerateFiles(string path)
    {
        return Directory.EnumerateFiles(path);
    }

    public IEnumerable<string> EnumerateFiles(string path, string searchPattern)
    {
        return Directory.EnumerateFiles(path, searchPattern);
    }

    public IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption)
    {
        return Directory.EnumerateFiles(path, searchPattern, searchOption);
    }

    public bool DirectoryExists(string path)
    {
        return Directory.Exists(path);
    }

    public IEnumerable<string> EnumerateFiles(string path, string searchPattern, EnumerationOptions enumerationOptions)
    {
        return Directory.EnumerateFiles(path, searchPattern, enumerationOptions);
    }

    /// <summary>
    /// Select is deferred, so no FileInfoAdapter is built until the result is iterated, and then
    /// one is built for each file.
    /// </summary>
    public IEnumerable<IFileInfo> EnumerateFilesExtended(string path)
    {
        var directoryInfo = new DirectoryInfo(path);
        return directoryInfo.EnumerateFiles().Select(f => new FileInfoAdapter(f));
    }

    public IEnumerable<IFileInfo> EnumerateFilesExtended(string path, string searchPattern)
    {
        var directoryInfo = new DirectoryInfo(path);
        return directoryInfo.EnumerateFiles(searchPattern).Select(f => new FileInfoAdapter(f));
    }

    public IEnumerable<IFileInfo> EnumerateFilesExtended(string path, string searchPattern, SearchOption searchOption)
    {
        var directoryInfo = new DirectoryInfo(path);
        return directoryInfo.EnumerateFiles(searchPattern, searchOption).Select(f => new FileInfoAdapter(f));
    }

    public IEnumerable<IFileInfo> EnumerateFilesExtended(string path, string searchPattern, EnumerationOptions enumerationOptions)
    {
        var directoryInfo = new DirectoryInfo(path);
        return directoryInfo.EnumerateFiles(searchPattern, enumerationOptions).Select(f => new FileInfoAdapter(f));
    }

    public string[] ReadAllLines(string path)
    {
        return File.ReadAllLines(path);
    }

    public string ReadAllText(string path)
    {
        return File.ReadAllText(path);
    }

    public byte[] ReadAllBytes(string path)
    {
        return File.ReadAllBytes(path);
    }

    public void WriteAllText(string path, string contents)
    {
        File.WriteAllText(path, contents);
    }

    public void WriteAllBytes(string path, byte[] bytes)
    {
        File.WriteAllBytes(path, bytes);
    }

    public void WriteAllBytes(string path, byte[] bytes, UnixFileMode createMode)
    {
        // FileMode.Create makes a new file or truncates an existing one. UnixCreateMode sets the
        // permissions only when the file is newly created.
        var fileParams = new FileStreamOptions { Mode = FileMode.Create, Access = FileAccess.Write, UnixCreateMode = createMode };
        using (var stream = File.Open(path, fileParams))
        {
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    public long GetSize(string path)
    {
        // FileInfo.Length throws FileNotFoundException for a missing file rather than returning
        // zero.
        return new FileInfo(path).Length;
    }

    public bool FileExists(string path)
    {
        return File.Exists(path);
    }

    public void MoveFile(string src, string dst, bool overwrite = false)
    {
        // Without overwrite, File.Move throws when dst already exists.
        if (!overwrite)
        {
            File.Move(src, dst);
        }
        else
        {
            // Copying a file onto itself and then deleting the source would remove the only copy,
            // so a move to an identical path string does nothing.
            if (src != dst)
            {
                // Overwrite is done as a copy followed by a delete. If the delete fails, the file
                // is left at both paths and the exception reaches the caller.
                File.Copy(src, dst, true);
                File.Delete(src);
            }
        }
    }

    public void CopyFile(string src, string dst, bool overwrite)
    {
        File.Copy(src, dst, overwrite);
    }

    public void TruncateFile(string path)
    {
        {
            // FileMode.Truncate needs the file to exist and throws FileNotFoundException
            // otherwise. The stream is closed at the end of the inner block.
            using var fileTrunc = new FileStream(path, FileMode.Truncate, FileAccess.Write);
            fileTrunc.SetLength(0);
        }
    }

    public void DeleteFile(string path)
    {
        File.Delete(path);
    }

    public string GetFinalPath(string path)
    {
        return NativePathResolver.Resolve(path);
    }
}
