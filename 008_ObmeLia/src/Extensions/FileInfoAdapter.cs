namespace ObmeLia.Extensions
{
    /// <summary>
    /// LinkTarget is null when the file is not a link.
    /// </summary>
    public class FileInfoAdapter : IFileInfo
    {
        private readonly FileInfo _fileInfo;

        public FileInfoAdapter(FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }

        public string Name => _fileInfo.Name;

        public string FullName => _fileInfo.FullName;

        public string LinkTarget => _fileInfo.LinkTarget;
    }
}
