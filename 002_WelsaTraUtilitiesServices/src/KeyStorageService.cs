/*
 * Keeps key blobs as individual files under one root directory and reads, checks and deletes them
 * by name. Every public method first checks the name, rejecting empty or whitespace names and any
 * containing "..", "\" or "/". It then resolves the full path and requires it to start with
 * rootPath. The read paths handle failure differently: RetrieveKey throws, TryRetrieveKey returns
 * null for IO and path errors, KeyExists returns false for a bad name, and DeleteKeys skips bad
 * names. Only StoreKey creates the directory; on Unix it makes files owner read/write.
 */
using ObmeLia.Exceptions;
using ObmeLia.Utilities.Services;

namespace WelsaTra.Utilities.Services;

public class KeyStorageService : IKeyStorageService
{
    private readonly IFilesystemService filesystemService;
    private readonly string rootPath;
    /// <summary>
    /// A name containing any of these substrings is refused, so a stored name cannot climb out of
    /// the root directory or reach into subdirectories.
    /// </summary>
    private readonly List<string> _unsupportedSubstrings;

    public KeyStorageService(string rootPath, IFilesystemService filesystemService)
    {
        this.rootPath = rootPath;
        this.filesystemService = filesystemService;
        this._unsupportedSubstrings = new List<string>(["..", @"\", "/"]);
    }

    public void StoreKey(string name, byte[] bytes)
    {
        AssertNameValid(name);

        // The directory must exist before the write. On Unix it is created with owner read, write
        // and execute; execute is what allows files inside it to be opened.
        var dir = GetOrCreateKeyDirectoryIfNeeded();
        var file = GetFullPathAndEnsureInRootPath([dir.FullName, name]);
        // Files are written as owner read/write only; Windows has no file modes, and the files
        // take the folder's permissions there.
        if (OperatingSystem.IsWindows())
        {
            filesystemService.WriteAllBytes(file, bytes);
            return;
        }

        filesystemService.WriteAllBytes(file, bytes, (UnixFileMode.UserRead | UnixFileMode.UserWrite));
    }

    public byte[] RetrieveKey(string name)
    {
        AssertNameValid(name);

        // Reads resolve against rootPath directly and never create the directory. A bad name
        // raises ArgumentException, a path outside the root raises InvalidPathException, and
        // filesystem failures such as a missing file propagate.
        var file = GetFullPathAndEnsureInRootPath([rootPath, name]);
        return filesystemService.ReadAllBytes(file);
    }

    public byte[]? TryRetrieveKey(string name)
    {
        if (!ValidateName(name)) 
        {
            return null;
        }
 
        try
        {
            var file = GetFullPathAndEnsureInRootPath([rootPath, name]);
            return filesystemService.ReadAllBytes(file);
        }
        catch (Exception e)
        {
            // Only IO and path errors count as an absent key; any other exception type still
            // reaches the caller.
            if (e is IOException || e is InvalidPathException)
            {
                return null;
            }

            throw;
        }
    }

    public void DeleteKeys(IEnumerable<string> names)
    {
        // Invalid names are dropped without an error. The query is lazy, so each FileExists check
        // runs just before its own delete inside the loop, and missing files are skipped.
        var nameValidated = names.Where(n => ValidateName(n)).Select(name => GetFullPathAndEnsureInRootPath(rootPath, name)).Where(x => filesystemService.FileExists(x));

        foreach (var name in nameValidated)
        {
            filesystemService.DeleteFile(name);
        }
    }

    public bool KeyExists(string name)
    {
        if (!ValidateName(name)) 
        {
            return false;
        }
        var path = GetFullPathAndEnsureInRootPath(rootPath, name);
        return filesystemService.FileExists(path);
    }

    private void AssertNameValid(string name)
    {
        if (!ValidateName(name))
        {
            throw new ArgumentException("name contains unsupported substrings", nameof(name));
        }

        return;
    }

    /// <summary>
    /// For example, "publickey-A1" passes, while "", "   ", "a/b" and "x..y" all fail.
    /// </summary>
    private bool ValidateName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }

        if (_unsupportedSubstrings.Any(s => name.Contains(s)))
        {
            return false;
        }

        return true;
    }

    private string GetFullPathAndEnsureInRootPath(params string[] pathSegments)
    {
        // Safeguard: Only read from directory that we're allowed to modify
        var path = Path.GetFullPath(Path.Combine(pathSegments));
        // The resolved path is compared as a string prefix of rootPath. A miss raises
        // InvalidPathException, which TryRetrieveKey treats as an absent key and the other callers
        // let propagate.
        if (!path.StartsWith(rootPath))
        {
            throw new InvalidPathException();
        }

        return path;
    }

    private DirectoryInfo GetOrCreateKeyDirectoryIfNeeded() =>
        OperatingSystem.IsWindows()
            ? filesystemService.CreateDirectory(rootPath)
            : filesystemService.CreateDirectory(rootPath, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
}
