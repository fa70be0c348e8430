/*
 * Before the first scene loads, a single manager is created from a Resources prefab and kept
 * across scene loads. It sends one critical-priority CDN request for each file in the database's
 * current data. Each request that succeeds with a non-empty local path raises a counter.
 * CheckIfFinished compares that counter with the list size and sets the flag that the static
 * properties read.
 */
using QuameVio.ServerService;
using UnityEngine;

public class EssentialCDNFilesManager : MonoBehaviour {
    /// <summary>
    /// Unity calls this before the first scene loads. If the prefab is missing, no instance exists,
    /// so AreAllFilesDownloaded stays false and DownloadRatio stays 0.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void CreateInstance()
    {
        LogIt.Mukul("Creating instance of EssentialCDNFilesMAnager");
        var prefab = Resources.Load<EssentialCDNFilesManager>("EssentialCDNFilesManager");

        if (prefab == null)
        {
            LogIt.Error(nameof(EssentialCDNFilesManager), "Unable to find the prefab for Essential CDN Files Manager");
            return;
        }

        s_instance = Instantiate(prefab);
        // Keeps the manager alive across scene changes, so CDN callbacks that arrive later still
        // reach a live object.
        DontDestroyOnLoad(s_instance.gameObject);
        s_instance.Init();
    }

    private static EssentialCDNFilesManager s_instance;

    [SerializeField]
    private EssentialCDNFilesDatabase m_essentialCDNFilesDatabase = null;

    private EssentialCDNFileVersion? m_currentData;
    private int m_totalFilesDownloaded;
    private int m_totalFilesNeedToBeDownloaded;
    private bool m_allFilesDownloaded;

    public static bool AreAllFilesDownloaded
    {
        get
        {
            if (s_instance == null)
                return false;

            return s_instance.m_allFilesDownloaded;
        }
    }

    public static float DownloadRatio
    {
        get
        {
            if (s_instance == null)
                return 0;

            // With no files to fetch, the ratio is reported as complete. Otherwise 3 of 4 files
            // downloaded gives 0.75.
            if (s_instance.m_totalFilesNeedToBeDownloaded <= 0)
                return 1;

            return (float)s_instance.m_totalFilesDownloaded / s_instance.m_totalFilesNeedToBeDownloaded;
        }
    }

    private void Init()
    {
        if (m_essentialCDNFilesDatabase)
        {
            m_currentData = m_essentialCDNFilesDatabase.GetCurrentData();
        }

        m_totalFilesDownloaded = 0;
        m_totalFilesNeedToBeDownloaded = 0;


        if (m_currentData.HasValue)
        {
            var list = m_currentData.Value.essentialFilesList;


            if (list != null && list.Count > 0)
            {
                m_totalFilesNeedToBeDownloaded = list.Count;

                for (int i = 0; i < list.Count; i++)
                {
                    new CdnRequest(list[i], Priority.Critical, HandleFileDownloaded);
                }
            }
        }
        // Called even when nothing was requested: with an empty or missing list, 0 >= 0 sets the
        // flag immediately.
        CheckIfFinished();
    }

    void HandleFileDownloaded(CdnResult _cdnResult)
    {
        // Failed results are not counted but still trigger the check, so the flag turns true only
        // after every listed file has succeeded.
        if (_cdnResult.Success && !string.IsNullOrEmpty(_cdnResult.LocalPath))
        {
            ++m_totalFilesDownloaded;
        }

        CheckIfFinished();
    }

    void CheckIfFinished()
    {
        // Nothing resets the flag to false once it is set.
        if (m_totalFilesDownloaded >= m_totalFilesNeedToBeDownloaded)
        {
            LogIt.Mukul("All essential files are downloaded");
            m_allFilesDownloaded = true;
        }
    }
}
