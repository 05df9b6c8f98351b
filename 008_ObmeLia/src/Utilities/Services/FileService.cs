using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Reflection;
namespace ObmeLia.Utilities.Services
{
    /// <summary>
    /// Service for working with the filesystem
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class FileService : IFileService
    {
        /// <summary>
        /// Enumerate the files in the given directory and return a list of their filenames.
        /// </summary>
        /// <param name="directory">Directory to parse.</param>
        /// <param name="pattern">Pattern to parse directory for.</param>
        /// <returns>List of filenames in the given directory matching the given pattern.</returns>
        public IList<string> FilesInDirectory(string directory, string pattern = "*.*")
        {
            // Throws if the directory does not exist; an empty directory yields an empty list.
            var directoryInfo = new DirectoryInfo(directory);
            // Only the top-level directory is searched, and full paths are returned rather than
            // bare names.
            return directoryInfo.GetFiles(pattern).Select(info => info.FullName).ToList();
        }
        /// <summary>
        /// Get the "ProductVersion" string from the file properties located at the given path.
        /// </summary>
        /// <param name="path">Path to file.</param>
        /// <returns>File's ProductVersion string.</returns>
        public string GetProductVersionFromPath(string path) => FileVersionInfo.GetVersionInfo(path).ProductVersion;
        /// <summary>
        /// Get the "FileVersion" string from the file properties located at the given path.
        /// </summary>
        /// <param name="path">Path to file.</param>
        /// <returns>File's FileVersion string.</returns>
        public string GetFileVersionFromPath(string path) => FileVersionInfo.GetVersionInfo(path).FileVersion;
        /// <summary>
        /// Create a <see cref="FileStream" /> file handle to the file at the given path.
        /// </summary>
        /// <param name="path">Path to file.</param>
        /// <returns>File stream.</returns>
        public Stream OpenRead(string path) => File.OpenRead(path);
        /// <summary>
        /// Read the contents of the file at the given path into a byte array.
        /// </summary>
        /// <param name="path">Path to file.</param>
        /// <returns>All bytes from the file.</returns>
        public byte[] ReadAllBytes(string path) => File.ReadAllBytes(path);
        /// <summary>
        /// Write the given byte array directly to the file at the given path.
        /// </summary>
        /// <param name="path">Path to file.</param>
        /// <param name="bytes">Bytes to write.</param>
        public void WriteAllBytes(string path, byte[] bytes) => File.WriteAllBytes(path, bytes);
        /// <summary>
        /// Creates a uniquely named folder under the current user's temp path and returns its full
        /// path; by default only the built-in Administrators group is granted access.
        /// </summary>
        public string GetTempFolderPath(bool adminOnly = true)
        {
            var randomName = Path.GetRandomFileName();
            var tempRootPath = Path.GetTempPath();
            // GetTempPath already ends in a separator, so this path has a doubled backslash;
            // Windows tolerates it and DirectoryInfo.FullName returns the normalized form.
            var tempDirectoryPath = $"{tempRootPath}\\{randomName}";

            DirectoryInfo di;
            if (!adminOnly)
            {
                // If we don't need to lock it down to the admin group, just create it as is
                di = Directory.CreateDirectory(tempDirectoryPath);
            }
            else
            {
                // Create the folder with full control granted to the administrators group
                var accessRule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
             FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
             PropagationFlags.None, AccessControlType.Allow);
                // A fresh DirectorySecurity with one rule is applied at creation, so the folder
                // never exists with looser inherited permissions in between.
                var security = new DirectorySecurity();
                security.SetAccessRuleProtection(true, false);
                security.AddAccessRule(accessRule);
                // Because the rule is set through ContainerInherit and ObjectInherit, files and
                // subfolders created inside also grant full control to Administrators.
                di = security.CreateDirectory(tempDirectoryPath);
            }

            // FullName is returned so callers get the normalized path that DeleteTempFolder later
            // compares against the temp root.
            return di.FullName;
        }

        /// <summary>
        /// Returns false, without throwing, when the folder is missing or lies outside the current
        /// user's temp path; otherwise deletes it recursively.
        /// </summary>
        public bool DeleteTempFolder(string path)
        {
            if(!Directory.Exists(path))
            {
                return false;
            }

            var tempPath = Path.GetTempPath();
            var fullPath = Path.GetFullPath(path);
            // The comparison is an ordinal-free, case-sensitive prefix check on the resolved path,
            // so a path must start exactly with the temp root text to be deleted.
            if (fullPath.IndexOf(tempPath) != 0)
            {
                // Ensure that we are only deleting a folder in the Temp folder for the active user
                return false;
            }

            // Recursive delete removes all contents; it can still throw if a file is locked or
            // access is denied.
            Directory.Delete(fullPath, true);
            return true;
        }

        public string GetAssemblyUpdatedDate(Assembly assembly)
        {
            FileInfo assemblyFileInformation = new FileInfo(assembly.Location);
            DateTime lastUpdatedTime = assemblyFileInformation.LastWriteTime;
            // "D" is the long date pattern in the current culture, so the text varies with the
            // machine's locale.
            return lastUpdatedTime.ToString("D", CultureInfo.CurrentCulture);
        }
    }
}
