using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using ObmeLia.Utilities.Services;

namespace AutoUpdateService.Appcast
{
    /// <summary>
    /// Reads the appcast and downloads the installer it names.
    /// </summary>
    public class UpdateService
    {
        private readonly HttpClient _httpClient;
        private readonly ISerializeService _serializeService;

        public UpdateService(HttpClient httpClient, ISerializeService serializeService)
        {
            _httpClient = httpClient;
            _serializeService = serializeService;
        }

        public async Task<IApplicationDataModel> GetApplicationDataFromAppcast(string url)
        {
            using (var appcast = await _httpClient.GetStreamAsync(url))
            {
                return _serializeService.ReadObjectFromStream<AppcastDataModel>(appcast).Application;
            }
        }

        /// <summary>
        /// Saves the file at <paramref name="url"/> into <paramref name="directory"/> under its own name.
        /// </summary>
        /// <returns>The path of the saved file.</returns>
        public async Task<string> DownloadFileFromAppcast(string url, string directory)
        {
            var path = Path.Combine(directory, Path.GetFileName(new Uri(url).LocalPath));
            using (var download = await _httpClient.GetStreamAsync(url))
            using (var file = File.Create(path))
            {
                await download.CopyToAsync(file);
            }

            return path;
        }
    }
}
