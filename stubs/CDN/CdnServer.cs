// Replacement for the CDN server: files are served from LANNODEX_HOME/cdn; a missing file, or no
// network (Application.internetReachability set to NotReachable), is a failed download.
using System.IO;
using UnityEngine;

namespace CDN
{
    public static class CdnServer
    {
        /// <summary>Downloads the file to the destination; false with an error when it cannot.</summary>
        public static bool Download(string fileName, string destination, out string error)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                error = "No internet connection";
                return false;
            }
            string source = Path.Combine(Player.Home, "cdn", fileName);
            if (string.IsNullOrEmpty(fileName) || fileName.Contains("..") || !File.Exists(source))
            {
                error = "404 Not Found: " + fileName;
                return false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(destination));
            File.Copy(source, destination, true);
            error = null;
            return true;
        }
    }
}
