using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ObmeLia.Utilities {
	/// <summary>
	/// An interface that wraps commonly used file-based methods
	/// </summary>
	public interface IFileService {
		/// <summary>
		/// Returns a list of filenames.
		/// </summary>
		/// <param name="directory">The directory to search, e.g. <c>c:\users</c></param>
		/// <param name="pattern">The glob or search pattern to use. Defaults to <c>"*.*"</c></param>
		/// <returns><seealso cref="IList{string}"/>A list of filenames</returns>
		IList<string> FilesInDirectory(string directory, string pattern = "*.*");

		/// <summary>
		/// Obtains the file product version from a specific path
		/// </summary>
		/// <param name="path">A specific file path to read its information from</param>
		/// <returns><seealso cref="string"/>File product version as string</returns>
		string GetProductVersionFromPath(string path);

		/// <summary>
		/// Returns a list of resource file paths relevant to the current application assembly given a subfolder
		/// </summary>
		/// <param name="folder">The subfolder to find within the assembly path</param>
		/// <returns><seealso cref="IList{string}"/>A list of resource file paths</returns>
		IList<string> GetResourcePathsFromFolder(string folder);

		/// <summary>
		/// Returns the image file bytes associated with the resource uri provided
		/// </summary>
		/// <param name="resourceUri">The uri to the image to grab. Uses the assembly's defined ResourceDictionary.Source. To
		/// access another assembly's resource use /Assembly;component/App.xaml</param>
		/// <returns><seealso cref="byte[]"/>An array of bytes containing the raw image object</returns>
		byte[] LoadResourceFromApplication(System.Uri resourceUri);

		/// <summary>
		/// Returns read-only stream for the provided path.
		/// </summary>
		/// <param name="path">The path to read from</param>
		/// <returns>The corresponding read-only stream</returns>
		Stream OpenRead(string path);

		/// <summary>
		/// Returns a path to a folder in the OS temporary folder (<see cref="System.IO.Path.GetTempPath"/>), given an
		/// optional subdirectory to check for that will be created in the folder path if not present.
		/// </summary>
		/// <param name="adminOnly">A value indicating whether the path should be in the machine temp path or in the
		/// user's local AppData. If admin only, the machine wide path should be used. If created as administrator,
		/// tmp file should only be accessible from an elevated (as administrator) process.</param>
		/// <returns><see cref="string"/>A string containing the temporary folder path</returns>
		string GetTempFolderPath(bool adminOnly = true);

		/// <summary>
		/// Possible recursively deletes all the files that <see cref="GetTempFolderPath"/> may have created.
		/// </summary>
		/// <param name="path">The path to the temporary folder</param>
		/// <returns><see cref="bool"/> indicating if the temp folder could be deleted</returns>
		bool DeleteTempFolder(string path);

		/// <summary>
		/// Retrieve the assembly build timestamp
		/// </summary>
		/// <value>The assembly build timestamp as a string</value>
		string GetAssemblyUpdatedDate(Assembly assembly);

		/// <summary>
		/// Send a message to a log file
		/// </summary>
		/// <param name="message">String message to log</param>
		/// <param name="path">Path to the file</param>
		void WriteToLogFile(string message, string path);


	}
}
