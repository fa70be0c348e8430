/*
 * A coroutine started in Awake takes at most one request each frame and downloads it with
 * CdnServer.Download. Successes and non-critical failures go to the request's callback. A failed
 * critical request is parked in a retry list, which goes back into the queue once the shared retry
 * time passes.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CDN;
using UnityEngine;

namespace QuameVio.ServerService
{
    /// <summary>
    /// Downloads CDN files into the device folder, one a frame, critical ones first. A failed
    /// critical download is reported once and tried again every few seconds until it succeeds;
    /// Initialize tries the waiting ones again at once.
    /// </summary>
    public class PriorityDownloadManager : MonoBehaviour, IPriorityDownloadManager
    {
        private const float RetrySeconds = 3f;

        private static PriorityDownloadManager s_instance;

        private readonly List<DownloadRequest> m_queue = new List<DownloadRequest>();
        private readonly List<DownloadRequest> m_waitingForRetry = new List<DownloadRequest>();
        /// <summary>
        /// Critical requests whose failure already reached their callback; nothing removes entries.
        /// </summary>
        private readonly HashSet<DownloadRequest> m_failureReported = new HashSet<DownloadRequest>();
        /// <summary>
        /// Shared by all waiting requests, and each critical failure pushes it to three seconds
        /// after that failure.
        /// </summary>
        private float m_nextRetryTime;

        public static PriorityDownloadManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = PersistentObject.Create<PriorityDownloadManager>("PriorityDownloadManager");
                }
                return s_instance;
            }
        }

        private void Awake()
        {
            StartCoroutine(Run());
        }

        public void Initialize()
        {
            // Zero makes waiting requests due on the next frame.
            m_nextRetryTime = 0f;
        }

        public string GenerateLocalPath(string fileName)
        {
            return Path.Combine(Application.persistentDataPath, "cdn", fileName);
        }

        public void GetLocalPathAsync(DownloadRequest request)
        {
            m_queue.Add(request);
        }

        private IEnumerator Run()
        {
            while (true)
            {
                // Yielding first means each pass of the loop starts at most one download per
                // frame.
                yield return null;
                if (m_waitingForRetry.Count > 0 && Time.realtimeSinceStartup >= m_nextRetryTime)
                {
                    m_queue.AddRange(m_waitingForRetry);
                    m_waitingForRetry.Clear();
                }
                // Critical sorts above Normal as the larger value, and because OrderByDescending
                // is stable, equal priorities go in queue order.
                DownloadRequest request = m_queue.OrderByDescending(r => r.Priority).FirstOrDefault();
                if (request != null)
                {
                    m_queue.Remove(request);
                    Download(request);
                }
            }
        }

        private void Download(DownloadRequest request)
        {
            string localPath = GenerateLocalPath(request.FileName);
            string error;
            var result = new CdnResult();
            if (CdnServer.Download(request.FileName, localPath, out error))
            {
                result.Success = true;
                result.LocalPath = localPath;
            }
            else
            {
                result.Error = error;
                LogIt.Warn(this, "Download of " + request.FileName + " failed: " + error);
                if (request.Priority == Priority.Critical)
                {
                    m_waitingForRetry.Add(request);
                    // Critical failures at 10 s and 11 s both wait until 14 s.
                    m_nextRetryTime = Time.realtimeSinceStartup + RetrySeconds;
                    // HashSet.Add returns false for a request it already holds, so only the first
                    // failure reaches the callback; later retries stay silent until a success.
                    if (!m_failureReported.Add(request))
                    {
                        return;
                    }
                }
            }
            if (request.Callback != null)
            {
                request.Callback(result);
            }
        }
    }
}
