using System;

namespace QuameVio.ServerService
{
    /// <summary>
    /// Asks the download manager for a CDN file as soon as it is made.
    /// </summary>
    public class CdnRequest
    {
        public CdnRequest(string fileName, Priority priority, Action<CdnResult> callback = null)
        {
            PriorityDownloadManager.Instance.GetLocalPathAsync(new DownloadRequest(fileName, callback) { Priority = priority });
        }
    }
}
