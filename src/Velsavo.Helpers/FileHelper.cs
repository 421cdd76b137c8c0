using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using log4net;

namespace Velsavo.Helpers
{
    public class FileHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        ///     Returns the local path to where our local application specific files are stored.
        /// </summary>
        /// <remarks>
        /// Locally the file will be stored in the user's application data folder,
        /// in a folder named after the entry assembly (and the optional subfolder).
        /// 
        /// For more details, see:
        ///    https://docs.microsoft.com/en-us/dotnet/api/system.environment.specialfolder
        /// </remarks>
        public static string GetLocalFilePath(string filename, string subfolder = null)
        {
            // The application folder is named after the entry assembly and is created on demand,
            // so this call has a file-system side effect even when no file is written.
            var appFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Assembly.GetEntryAssembly().GetName().Name);

            if (!string.IsNullOrEmpty(subfolder))
            {
                appFolder = Path.Combine(appFolder, subfolder);
            }

            if (!Directory.Exists(appFolder))
            {
                Directory.CreateDirectory(appFolder);
            }

            return Path.Combine(appFolder, filename);
        }

        /// <summary>
        ///     Download a binary file from the Internet to a local binary file.
        /// </summary>
        public static async Task<string> DownloadUrlToFileAsync(string url, string filename = null, string subfolder = null)
        {
            Logger.Info("Downloading URL: " + url);

            var client = new HttpClient();
            var response = await client.GetAsync(url);

            Logger.Info("HTTP status: " + response.StatusCode);
            // Only 200 is accepted. A missing Content-Length is null, not 0, and does not throw.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new Exception("Unexpected HTTP response: " + response.StatusCode + ", " + response.ReasonPhrase);
            }
            else if (response.Content.Headers.ContentLength == 0)
            {
                throw new Exception("Missing contents");
            }

            if (string.IsNullOrEmpty(filename))
            {
                // Without a filename, everything after the last '/' of the url is used, including
                // any query string.
                filename = url.Substring(url.LastIndexOf("/") + 1);
            }
            var localFile = GetLocalFilePath(filename, subfolder);

            // File.OpenWrite does not truncate, so a longer old file would keep trailing bytes
            // unless it is deleted first.
            if (File.Exists(localFile))
            {
                File.Delete(localFile);
            }

            using var sourceStream = await response.Content.ReadAsStreamAsync();
            using var targetStream = File.OpenWrite(localFile);

            await sourceStream.CopyToAsync(targetStream);
            await targetStream.FlushAsync();
            // Disposing these streams again at the end of the using declarations is a no-op.
            sourceStream.Dispose();
            targetStream.Dispose();

            return localFile;  
        }

        /// <summary>
        ///     Store a binary stream to a local file.
        /// </summary>
        public static async Task<string> StoreBinaryFileAsync(byte[] data, string filename, string subfolder = null)
        {
            // data must not be null. Its Length is read before anything else.
            Logger.Info("Storing " + data.Length + " bytes of binary data to file: " + filename);

            var localFile = GetLocalFilePath(filename, subfolder);

            if (File.Exists(localFile))
            {
                File.Delete(localFile);
            }

            using var targetStream = File.OpenWrite(localFile);

            await targetStream.WriteAsync(data, 0, data.Length);
            await targetStream.FlushAsync();
            targetStream.Dispose();

            return localFile;
        }
    }
}
