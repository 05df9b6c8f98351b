/*
 * Wraps file system access: listing files in a directory by pattern, reading product and file
 * version strings, opening, reading and writing files, creating and deleting a temporary folder
 * that can be limited to admins, and reporting an assembly's updated date as a string.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ObmeLia.Utilities.Services
{
    public interface IFileService
    {
        IList<string> FilesInDirectory(string directory, string pattern = "*.*");

        string GetProductVersionFromPath(string path);

        string GetFileVersionFromPath(string path);

        Stream OpenRead(string path);

        byte[] ReadAllBytes(string path);

        void WriteAllBytes(string path, byte[] bytes);

        string GetTempFolderPath(bool adminOnly = true);

        bool DeleteTempFolder(string path);

        string GetAssemblyUpdatedDate(Assembly assembly);
    }
}
