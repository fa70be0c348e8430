using System;
using UnityEngine;

namespace QuameVio.ServerService
{
    /// <summary>
    /// Asks the download manager for a CDN file as soon as it is made; a coroutine can wait for it.
    /// </summary>
    public class CdnRequest : CustomYieldInstruction
    {
        private CdnResult m_result;

        public CdnRequest(string fileName, Priority priority, Action<CdnResult> callback = null)
        {
            PriorityDownloadManager.Instance.GetLocalPathAsync(new DownloadRequest(fileName, result =>
            {
                m_result = result;
                callback?.Invoke(result);
            }) { Priority = priority });
        }

        public override bool keepWaiting
        {
            get { return m_result == null; }
        }

        public string LocalPath
        {
            get { return m_result == null ? null : m_result.LocalPath; }
        }

        public string Error
        {
            get { return m_result == null ? null : m_result.Error; }
        }
    }
}
