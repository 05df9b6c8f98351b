/*
 * Gathers facts about the current process and other processes, and runs external commands.
 * RunCommandGetOutputWithEnvironment is the core runner: RunCommandGetOutput and
 * GetProcessUsingPort go through it. It collects stdout and stderr asynchronously and turns a
 * non-zero exit into a logged error or an exception. GetProcessIdFromSocketInode finds the pid
 * that owns a socket inode by scanning /proc through an IFilesystemService, and the GetFilePath
 * methods read a process's main module path through ProcessAdapter. The only shared state is the
 * static logger.
 */
using System.Diagnostics;
using System.Text;
using ObmeLia.Extensions;
using ObmeLia.Logging;

namespace ObmeLia.Utilities.Services
{
    public partial class ProcessService : IProcessService
    {
        private static readonly ILog logger = LogManager.GetLogger<ProcessService>();

        public string GetExecutableDirectory()
        {
            string fullExePath = GetExecutablePath();
            return Path.GetDirectoryName(fullExePath);
        }

        public string GetExecutableFileName()
        {
            return Path.GetFileName(GetExecutablePath());
        }

        public bool IsAdministrator()
        {
            return PlatformDetection.IsSuperUser;
        }

        public bool Is64BitProcess()
        {
            return Environment.Is64BitProcess;
        }

        /// <summary>
        /// With -t, lsof prints only pids. throwOnError turns a non-zero exit into an exception,
        /// and every failure, including a missing lsof, becomes an empty string. Several pids stay
        /// newline-separated because Trim strips only the ends.
        /// </summary>
        public string GetProcessUsingPort(int portNumber)
        {
            try
            {
                var result = RunCommandGetOutput("lsof", $"-t -n -i :{portNumber}", true);
                return result.Trim();
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Process.GetProcessById throws for a pid that is not running; that case, like any other
        /// failure, returns an empty string.
        /// </summary>
        public string GetProcessNameFromPid(int pid)
        {
            try
            {
                return Process.GetProcessById(pid).ProcessName;
            }
            catch
            {
                return string.Empty;
            }
        }

        public string GetFileVersionFromProcess(IProcess process)
        {
            return "";
        }

        public string RunCommandGetOutput(string command, string arguments, bool throwOnError = false)
        {
            return RunCommandGetOutputWithEnvironment(command, arguments, throwOnError);
        }

        /// <summary>
        /// StartInfo.EnvironmentVariables starts as a copy of this process's environment, so the
        /// given entries are added to it or replace inherited values.
        /// </summary>
        public string RunCommandGetOutputWithEnvironment(string command, string arguments = "", bool throwOnError = false, Dictionary<string, string> environmentVariables = null)
        {
            using var process = new Process
            {
                StartInfo =
                {
                    FileName = command,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            };

            if (environmentVariables != null)
            {
                foreach (var envVar in environmentVariables)
                {
                    process.StartInfo.EnvironmentVariables[envVar.Key] = envVar.Value;
                }
            }

            // The builders are filled from the reader callbacks and are read only after both
            // end-of-stream signals have arrived.
            var output = new StringBuilder();
            var error = new StringBuilder();

            using (var outputHandle = new AutoResetEvent(false))
            using (var errorHandle = new AutoResetEvent(false))
            {
                // A null Data marks the end of the stream and releases the matching wait below.
                // The handlers must be attached before BeginOutputReadLine and BeginErrorReadLine.
                process.OutputDataReceived += (sender, e) =>
                {
                    if (e.Data == null)
                    {
                        outputHandle.Set();
                    }
                    else
                    {
                        output.AppendLine(e.Data);
                    }
                };

                process.ErrorDataReceived += (sender, e) =>
                {
                    if (e.Data == null)
                    {
                        errorHandle.Set();
                    }
                    else
                    {
                        error.AppendLine(e.Data);
                    }
                };

                // Start throws when the command cannot be launched, whatever throwOnError says.
                process.Start();
                
                // Both pipes are drained asynchronously so that a child filling one pipe cannot
                // stall while the other is being read.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                // Waiting for both end-of-stream signals and then for exit ensures the builders
                // hold all output before ExitCode and the text are used.
                outputHandle.WaitOne();
                errorHandle.WaitOne();
                process.WaitForExit();

                // When throwOnError is false, a failure is only logged and whatever stdout was
                // produced is still returned.
                if (process.ExitCode != 0)
                {
                    var message = $"Command failed: {command} (exit code {process.ExitCode}): {error}";
                    if (throwOnError)
                    {
                        throw new InvalidOperationException(message);
                    }
                    logger.Error(message);
                }

                // AppendLine leaves a trailing newline, which is removed here. For example, lines
                // "a" and "b" give "a\nb", and a command with no output gives an empty string.
                return output.ToString()?.TrimEnd() ?? "";
            }
        }

        /// <summary>
        /// Run a command with non redirect loutput. STDOUT and STDERR will not be sent to the callin process.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="arguments"></param>
        /// <returns></returns>
        public int RunCommandGetExitCode(string command, string arguments = "")
        {
            // Standard output is redirected and read to the end, then discarded. This also keeps the
            // child's output out of the caller's console.
            using var process = new Process
            {
                StartInfo =
                {
                    FileName = command,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true, // Needed to hide popup
                    WindowStyle = ProcessWindowStyle.Hidden

                }
            };
            // Only stdout is redirected; stderr is not, so the child writes it to the stream it
            // inherits.
            process.Start();

            // Stdout is drained before WaitForExit so that a child writing more than the pipe
            // buffer holds does not block waiting for a reader.
            process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }

        /// <summary>
        /// A caller may supply its own IFilesystemService to provide the /proc view; otherwise a
        /// new FilesystemService is used.
        /// </summary>
        public int? GetProcessIdFromSocketInode(ulong inode, IFilesystemService? filesystemService = null)
        {
            filesystemService ??= new FilesystemService();
            try
            {
                foreach (var procDir in filesystemService.EnumerateDirectories("/proc", "*", SearchOption.TopDirectoryOnly))
                {
                    // Only numeric directory names under /proc are process ids; entries such as
                    // self are skipped.
                    if (!int.TryParse(Path.GetFileName(procDir), out var pid)) continue;

                    try
                    {
                        var fdPath = $"/proc/{pid}/fd";
                        var fdFiles = filesystemService.EnumerateFilesExtended(fdPath, "*", SearchOption.TopDirectoryOnly);
                        foreach (var fdFile in fdFiles)
                        {
                            // Entries in /proc/<pid>/fd are named by descriptor number and link to
                            // their targets, with sockets appearing as socket:[inode].
                            if (!int.TryParse(fdFile.Name, out _)) continue;
                            var linkTarget = fdFile.LinkTarget;
                            if (linkTarget?.StartsWith("socket:[") != true) continue;

                            // For socket:[12345], the ']' is at index 13, so the substring from
                            // index 8 with length 5 is 12345. Without a ']', the rest of the
                            // string is taken.
                            var inodeStart = linkTarget.IndexOf(']', StringComparison.Ordinal);
                            if (inodeStart == -1) inodeStart = linkTarget.Length;
                            const int keyStart = 8; // length of "socket:["
                            var inodeStr = linkTarget.Substring(keyStart, inodeStart - keyStart);
                            // ulong.Parse throws on a non-numeric inode. That exception is not in
                            // the per-process filter, so it ends the whole scan at the outer catch
                            // and the method returns null.
                            if (ulong.Parse(inodeStr) == inode)
                            {
                                // The first match in /proc enumeration order wins.
                                return pid;
                            }
                        }
                    }
                    catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException or DirectoryNotFoundException or FileNotFoundException)
                    {
                        // Skip processes we can't access or that disappeared
                    }
                }
            }
            catch (Exception e)
            {
                // Any other error, including one from listing /proc itself, is logged and gives
                // null, the same result as finding no match.
                logger.Error("Error finding source process from inode", e);
            }

            return null;
        }

        public string GetFilePathFromProcess(IProcess process)
        {
            return process.GetMainModuleFileName();
        }

        public string GetFilePathFromProcessId(int processId)
        {
            // GetProcessById throws for a pid that is not running, and this method does not catch
            // it.
            var process = GetProcessById(processId);
            return GetFilePathFromProcess(process);
        }

        public IProcess GetProcessById(int processId)
        {
            return new ProcessAdapter(Process.GetProcessById(processId));
        }
    }
}
