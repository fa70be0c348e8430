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

        /// <summary>The local path of a downloaded file, or null when it has not been downloaded.</summary>
        public string GetLocalPath(string fileName)
        {
            string path = PriorityDownloadManager.Instance.GenerateLocalPath(fileName);
            return File.Exists(path) ? path : null;
        }
    }
}
