/*
 * Lists what a CDN download queue offers: local paths and queued requests.
 */
namespace QuameVio.ServerService
{
    public interface IPriorityDownloadManager
    {
        void Initialize();

        string GenerateLocalPath(string fileName);

        void GetLocalPathAsync(DownloadRequest request);
    }
}
