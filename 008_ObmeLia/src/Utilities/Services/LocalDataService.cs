/*
 * Stores small JSON records on disk under a "localdata" directory inside the unsandboxed data
 * directory. There is one file per user holding a salt, and one system-wide file holding named
 * persistent TPM handles. Every save reads the current record, applies a mutator delegate to it
 * and writes the whole object back, so fields it does not touch are kept. A missing or empty file
 * reads as a freshly constructed record. The first write of a file also creates its directory and
 * strips group and other permissions from the whole base tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Security.AccessControl;
using ObmeLia.Logging;
using ObmeLia.Health;

namespace ObmeLia.Utilities.Services;

public class LocalDataService : ILocalDataService
{
    private static readonly ILog logger = ObmeLia.Logging.LogManager.GetLogger<ServerCertificateService>();
    /// <summary>
    /// The system file sits directly in this directory, and each user file sits in a subdirectory
    /// named after the user.
    /// </summary>
    private static readonly string basePath = Path.Combine(ConfigurationUtilities.LinuxUnsandboxedDataDir, "localdata");
    private readonly IProcessService processService;
    private readonly IFilesystemService filesystemService;
    private readonly ISerializeService serializeService;

    /// <summary>
    /// Each missing dependency is replaced by a new default implementation.
    /// </summary>
    public LocalDataService(IProcessService processService = null, ISerializeService serializeService = null, IFilesystemService filesystemService = null)
    {
        this.processService = processService ?? new ProcessService();
        this.serializeService = serializeService ?? new SerializeService();
        this.filesystemService = filesystemService ?? new FilesystemService();
    }

    public string GetSalt(string userName)
    {
        return GetUserLocalData(userName).Salt;
    }

    public void SaveSalt(string userName, string salt)
    {
        SaveUserLocalData(userName, d => d.Salt = salt);
    }

    /// <summary>
    /// Returns null when no handle is stored under keyName, including when the system file does not
    /// exist yet.
    /// </summary>
    public uint? GetPersistentTpmHandle(string keyName)
    {
        if (!GetSystemLocalData().PersistentTpmHandles.TryGetValue(keyName, out var handle))
        {
            return null;
        }

        return handle;
    }

    public void SavePersistentTpmHandle(string keyName, uint handle)
    {
        // Assigning through the indexer adds a new name or overwrites the handle already stored
        // under it.
        SaveSystemLocalData(d => d.PersistentTpmHandles[keyName] = handle);
    }

    public void RemovePersistentHandle(string keyName)
    {
        SaveSystemLocalData(d => d.PersistentTpmHandles.Remove(keyName));
    }

    public string[] GetPersistedTpmHandleNames()
    {
        var data = GetSystemLocalData();
        return data.PersistentTpmHandles.Keys.ToArray();
    }

    /// <summary>
    /// A null or empty user name throws before any path is built, so no file lookup happens for it.
    /// </summary>
    private UserLocalData GetUserLocalData(string userName)
    {
        if (string.IsNullOrEmpty(userName))
        {
            throw new ArgumentException("Missing browser process owner");
        }
        var localDatafilePath = GetLocalDataPath(userName);
        return GetLocalDataFromPath<UserLocalData>(localDatafilePath) ?? new UserLocalData(null);
    }

    private SystemLocalData GetSystemLocalData()
    {
        var localDatafilePath = GetLocalDataPath();
        return GetLocalDataFromPath<SystemLocalData>(localDatafilePath) ?? new SystemLocalData(null);
    }

    /// <summary>
    /// Returns default(T), which is null for these record classes, when the file or its directory
    /// is missing or the file is empty. Other exceptions, including deserialization errors,
    /// propagate to the caller.
    /// </summary>
    private T GetLocalDataFromPath<T>(string path)
    {
        try
        {
            var localData = filesystemService.ReadAllText(path);
            if (!string.IsNullOrEmpty(localData))
            {
                return serializeService.ReadObjectFromBytes<T>(Encoding.UTF8.GetBytes(localData));
            }
            logger.Info("Local data file was empty.");
        }
        catch (DirectoryNotFoundException)
        {
            logger.Info("No local data file found.");
        }
        catch (FileNotFoundException)
        {
            logger.Info("No local data file found.");
        }

        return default;
    }

    /// <summary>
    /// Validates the user name itself before building the path.
    /// </summary>
    private void SaveUserLocalData(string userName, Action<UserLocalData> mutator)
    {
        if (string.IsNullOrEmpty(userName))
        {
            throw new ArgumentException("Missing browser process owner");
        }
        var localDatafilePath = GetLocalDataPath(userName);
        // GetUserLocalData repeats the user name check and supplies a new record when none exists.
        var data = GetUserLocalData(userName);
        mutator(data);
        SaveLocalData(localDatafilePath, data);
    }

    private void SaveSystemLocalData(Action<SystemLocalData> mutator)
    {
        var localDatafilePath = GetLocalDataPath();
        var data = GetSystemLocalData();
        mutator(data);
        SaveLocalData(localDatafilePath, data);
    }

    /// <summary>
    /// On first creation, the empty file is written and the chmod runs before the serialized
    /// content is written. This way the data lands in a file whose tree already denies group and
    /// other access.
    /// </summary>
    private void SaveLocalData<T>(string path, T data)
    {
        if (!filesystemService.FileExists(path))
        {
            filesystemService.CreateDirectory(Path.GetDirectoryName(path));
            filesystemService.WriteAllText(path, "");
            processService.RunCommandGetOutput("chmod", "-R g-rwx,o-rwx " + basePath, true);
        }
        filesystemService.WriteAllText(path, serializeService.WriteObjectToString(data));
    }

    /// <summary>
    /// For a user named u1, the path is basePath/u1/localdata.json.
    /// </summary>
    private static string GetLocalDataPath(string userName)
    {
        return Path.Combine(basePath, userName, "localdata.json");
    }

    private static string GetLocalDataPath()
    {
        return Path.Combine(basePath, "localdata.json");
    }
}
