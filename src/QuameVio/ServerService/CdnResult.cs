namespace QuameVio.ServerService
{
    /// <summary>
    /// How a download ended: the local path of the file, or the error.
    /// </summary>
    public class CdnResult
    {
        public bool Success;
        public string LocalPath;
        public string Error;
    }
}
