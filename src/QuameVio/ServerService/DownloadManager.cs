using System.IO;

namespace QuameVio.ServerService
{
    /// <summary>
    /// Where downloaded CDN files are on the device.
    /// </summary>
    public class DownloadManager
    {
        private static DownloadManager s_instance;

        public static DownloadManager Instance
        {
            get { return s_instance ?? (s_instance = new DownloadManager()); }
        }

        /// <summary>Where a downloaded file is kept, downloaded or not.</summary>
        public string GenerateLocalPath(string fileName)
        {
            return PriorityDownloadManager.Instance.GenerateLocalPath(fileName);
        }

        /// <summary>The local path of a downloaded file, or null when it has not been downloaded.</summary>
        public string GetLocalPath(string fileName)
        {
            string path = GenerateLocalPath(fileName);
            return File.Exists(path) ? path : null;
        }
    }
}
