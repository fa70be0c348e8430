using System;

namespace QuameVio.ServerService
{
    /// <summary>
    /// A file to fetch from the CDN, and who to tell when it is there.
    /// </summary>
    public class DownloadRequest
    {
        public DownloadRequest(string fileName, Action<CdnResult> callback)
        {
            FileName = fileName;
            Callback = callback;
        }

        public string FileName { get; private set; }

        public Action<CdnResult> Callback { get; private set; }

        public Priority Priority { get; set; }
    }
}
